// Replacement of the IFC toolkit (the Xbim.* namespaces), written from the plug-in's calls:
// the instance base, the attribute order of the schema and the ISO 10303-21 writer.
namespace Xbim.XbimExtensions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Xbim.IO;

    /// <summary>
    /// What a validation looks at.
    /// </summary>
    [Flags]
    public enum ValidationFlags
    {
        Properties = 1,
        Inverses = 2
    }

    /// <summary>
    /// An instance of a model.
    /// </summary>
    public abstract class PersistEntity
    {
        /// <summary>
        /// Gets the number of the instance in its model (the #n of the file).
        /// </summary>
        public int EntityLabel { get; internal set; }

        /// <summary>
        /// Gets the model the instance belongs to.
        /// </summary>
        public XbimModel ModelOf { get; internal set; }
    }

    /// <summary>
    /// A list attribute of an instance; <see cref="First"/> is its first item.
    /// </summary>
    public class ItemSet<T> : List<T>
    {
        /// <summary>
        /// Gets the first item, or the default when the list is empty.
        /// </summary>
        public T First
        {
            get { return this.Count > 0 ? this[0] : default(T); }
        }
    }

    /// <summary>
    /// A value of a defined type that is written with its type name where a select holds it.
    /// </summary>
    public interface IExpressValue
    {
        /// <summary>
        /// Gets the value as it is written in a file, without its type name.
        /// </summary>
        string StepValue { get; }
    }

    /// <summary>
    /// Marks a property as the attribute at <see cref="Order"/> of its entity (within the
    /// declaring class; the attributes of the parents come first).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StepAttribute : Attribute
    {
        private static readonly Dictionary<Type, List<StepAttribute>> Cache = new Dictionary<Type, List<StepAttribute>>();

        public StepAttribute(int order)
        {
            this.Order = order;
        }

        /// <summary>Gets the position within the declaring class.</summary>
        public int Order { get; }

        /// <summary>Gets or sets whether the schema requires a value (or, for a list, an item).</summary>
        public bool Mandatory { get; set; }

        /// <summary>Gets or sets whether the attribute is derived and written as *.</summary>
        public bool Derived { get; set; }

        /// <summary>Gets the property this attribute marks.</summary>
        public PropertyInfo Property { get; private set; }

        /// <summary>
        /// Gets the attributes of an entity type in schema order.
        /// </summary>
        public static List<StepAttribute> Of(Type type)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue(type, out var attributes))
                {
                    var chain = new List<Type>();
                    for (var t = type; t != null && t != typeof(PersistEntity); t = t.BaseType)
                    {
                        chain.Insert(0, t);
                    }
                    attributes = new List<StepAttribute>();
                    foreach (var t in chain)
                    {
                        attributes.AddRange(t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                            .Select(p => new { p, a = p.GetCustomAttribute<StepAttribute>() })
                            .Where(x => x.a != null)
                            .OrderBy(x => x.a.Order)
                            .Select(x => { x.a.Property = x.p; return x.a; }));
                    }
                    Cache[type] = attributes;
                }
                return attributes;
            }
        }
    }

    /// <summary>
    /// Writes instances as an ISO 10303-21 file of schema IFC2X3.
    /// </summary>
    public static class StepWriter
    {
        /// <summary>
        /// Writes the header and one line per instance.
        /// </summary>
        public static void Write(IEnumerable<PersistEntity> instances, string name, TextWriter writer)
        {
            writer.WriteLine("ISO-10303-21;");
            writer.WriteLine("HEADER;");
            writer.WriteLine("FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');");
            writer.WriteLine("FILE_NAME({0},{1},(''),(''),'','','');", Text(name), Text(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)));
            writer.WriteLine("FILE_SCHEMA(('IFC2X3'));");
            writer.WriteLine("ENDSEC;");
            writer.WriteLine("DATA;");
            foreach (var entity in instances)
            {
                writer.Write("#");
                writer.Write(entity.EntityLabel.ToString(CultureInfo.InvariantCulture));
                writer.Write("=");
                writer.Write(entity.GetType().Name.ToUpperInvariant());
                writer.Write("(");
                writer.Write(string.Join(",", StepAttribute.Of(entity.GetType()).Select(a => a.Derived ? "*" : Value(a.Property.GetValue(entity, null), a.Property.PropertyType))));
                writer.WriteLine(");");
            }
            writer.WriteLine("ENDSEC;");
            writer.WriteLine("END-ISO-10303-21;");
        }

        /// <summary>
        /// Gets a value as it is written in a file; a defined type in a select is typed.
        /// </summary>
        public static string Value(object value, Type declared)
        {
            switch (value)
            {
                case null:
                    return "$";
                case PersistEntity entity:
                    return "#" + entity.EntityLabel.ToString(CultureInfo.InvariantCulture);
                case string text:
                    return Text(text);
                case bool flag:
                    return flag ? ".T." : ".F.";
                case double real:
                    return Real(real);
                case int number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case Enum enumeration:
                    return "." + enumeration.ToString().ToUpperInvariant() + ".";
                case IExpressValue express:
                    return declared.IsInterface || declared == typeof(object)
                        ? value.GetType().Name.ToUpperInvariant() + "(" + express.StepValue + ")"
                        : express.StepValue;
                case IEnumerable list:
                    return "(" + string.Join(",", list.Cast<object>().Select(v => Value(v, typeof(object)))) + ")";
                default:
                    throw new NotSupportedException(value.GetType().Name);
            }
        }

        /// <summary>
        /// Writes a real with a decimal point, in the invariant culture.
        /// </summary>
        public static string Real(double value)
        {
            string text = value.ToString("R", CultureInfo.InvariantCulture);
            if (text.IndexOf('.') >= 0)
            {
                return text;
            }
            int exponent = text.IndexOf('E');
            return exponent < 0 ? text + "." : text.Insert(exponent, ".");
        }

        /// <summary>
        /// Writes a string in STEP encoding: quote and backslash doubled, non-ASCII as \X2\hhhh\X0\.
        /// </summary>
        public static string Text(string value)
        {
            var result = new StringBuilder("'");
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\'')
                {
                    result.Append("''");
                }
                else if (c == '\\')
                {
                    result.Append("\\\\");
                }
                else if (c >= 32 && c < 127)
                {
                    result.Append(c);
                }
                else
                {
                    result.Append("\\X2\\");
                    while (i < value.Length && (value[i] < 32 || value[i] >= 127))
                    {
                        result.Append(((int)value[i]).ToString("X4", CultureInfo.InvariantCulture));
                        i++;
                    }
                    i--;
                    result.Append("\\X0\\");
                }
            }
            return result.Append('\'').ToString();
        }
    }
}
