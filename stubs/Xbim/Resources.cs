// Replacement of the IFC toolkit (the Xbim.* namespaces), written from the plug-in's calls:
// representations, layers, properties, owner history, actors, units and measures of IFC2X3.
namespace Xbim.Ifc2x3.RepresentationResource
{
    using Xbim.Ifc2x3.GeometryResource;
    using Xbim.Ifc2x3.PresentationOrganizationResource;
    using Xbim.XbimExtensions;

    /// <summary>The context of representations.</summary>
    public abstract class IfcRepresentationContext : PersistEntity
    {
        /// <summary>
        /// In this stub the identifier is always null, whereas xBIM lets it be set, and the same
        /// holds for each other private getter here that returns a fixed value.
        /// </summary>
        [Step(1)] private string ContextIdentifier => null;
        [Step(2)] public string ContextType { get; set; }
    }

    /// <summary>A geometric context: dimension, precision and world coordinate system.</summary>
    public class IfcGeometricRepresentationContext : IfcRepresentationContext
    {
        [Step(1, Mandatory = true)] public int CoordinateSpaceDimension { get; set; }
        [Step(2)] public double? Precision { get; set; }
        [Step(3, Mandatory = true)] public IfcAxis2Placement WorldCoordinateSystem { get; set; }
        /// <summary>
        /// True north is always null in this stub; xBIM lets it be set.
        /// </summary>
        [Step(4)] private IfcDirection TrueNorth => null;
    }

    /// <summary>A representation: items in a context.</summary>
    public abstract class IfcRepresentation : PersistEntity, IfcLayeredItem
    {
        [Step(1, Mandatory = true)] public IfcRepresentationContext ContextOfItems { get; set; }
        [Step(2)] public string RepresentationIdentifier { get; set; }
        [Step(3)] public string RepresentationType { get; set; }
        [Step(4, Mandatory = true)] public ItemSet<IfcRepresentationItem> Items { get; } = new ItemSet<IfcRepresentationItem>();
    }

    /// <summary>A shape representation.</summary>
    public class IfcShapeRepresentation : IfcRepresentation
    {
    }

    /// <summary>The representations of a product.</summary>
    public abstract class IfcProductRepresentation : PersistEntity
    {
        [Step(1)] private string Name => null;
        [Step(2)] private string Description => null;
        [Step(3, Mandatory = true)] public ItemSet<IfcRepresentation> Representations { get; } = new ItemSet<IfcRepresentation>();
    }

    /// <summary>The shape of a product.</summary>
    public class IfcProductDefinitionShape : IfcProductRepresentation
    {
    }
}

namespace Xbim.Ifc2x3.PresentationOrganizationResource
{
    using Xbim.XbimExtensions;

    /// <summary>What a layer can hold (select).</summary>
    public interface IfcLayeredItem
    {
    }

    /// <summary>A named layer of representations.</summary>
    public class IfcPresentationLayerAssignment : PersistEntity
    {
        [Step(1, Mandatory = true)] public string Name { get; set; }
        [Step(2)] private string Description => null;
        [Step(3, Mandatory = true)] public ItemSet<IfcLayeredItem> AssignedItems { get; } = new ItemSet<IfcLayeredItem>();
        [Step(4)] private string Identifier => null;
    }
}

namespace Xbim.Ifc2x3.PropertyResource
{
    using Xbim.Ifc2x3.MeasureResource;
    using Xbim.XbimExtensions;

    /// <summary>A property.</summary>
    public abstract class IfcProperty : PersistEntity
    {
        [Step(1, Mandatory = true)] public string Name { get; set; }
        [Step(2)] private string Description => null;
    }

    /// <summary>A property with one value.</summary>
    public class IfcPropertySingleValue : IfcProperty
    {
        [Step(1)] public IfcValue NominalValue { get; set; }
        /// <summary>
        /// The unit is always null in this stub, unlike xBIM, where a property value can carry its
        /// own unit.
        /// </summary>
        [Step(2)] private IfcUnit Unit => null;
    }
}

namespace Xbim.Ifc2x3.UtilityResource
{
    using Xbim.Ifc2x3.ActorResource;
    using Xbim.XbimExtensions;

    /// <summary>
    /// This stub keeps only ADDED, as an internal type. The IFC2X3 schema and xBIM define further
    /// change actions and expose them publicly.
    /// </summary>
    internal enum IfcChangeActionEnum
    {
        ADDED
    }

    /// <summary>Who made an instance, with which application, and when.</summary>
    public class IfcOwnerHistory : PersistEntity
    {
        [Step(1, Mandatory = true)] public IfcPersonAndOrganization OwningUser { get; set; }
        [Step(2, Mandatory = true)] public IfcApplication OwningApplication { get; set; }
        [Step(3)] private object State => null;
        /// <summary>
        /// The change action is fixed to ADDED in this stub, whereas xBIM lets it be set.
        /// </summary>
        [Step(4, Mandatory = true)] private IfcChangeActionEnum ChangeAction => IfcChangeActionEnum.ADDED;
        [Step(5)] private int? LastModifiedDate => null;
        [Step(6)] private IfcPersonAndOrganization LastModifyingUser => null;
        [Step(7)] private IfcApplication LastModifyingApplication => null;
        [Step(8, Mandatory = true)] internal int CreationDate { get; set; }
    }

    /// <summary>An application.</summary>
    public class IfcApplication : PersistEntity
    {
        [Step(1, Mandatory = true)] internal IfcOrganization ApplicationDeveloper { get; set; }
        [Step(2, Mandatory = true)] internal string Version { get; set; }
        [Step(3, Mandatory = true)] internal string ApplicationFullName { get; set; }
        [Step(4, Mandatory = true)] internal string ApplicationIdentifier { get; set; }
    }
}

namespace Xbim.Ifc2x3.ActorResource
{
    using Xbim.XbimExtensions;

    /// <summary>The purpose of an address.</summary>
    public enum IfcAddressType
    {
        HOME
    }

    /// <summary>A person.</summary>
    public class IfcPerson : PersistEntity
    {
        [Step(1)] private string Id => null;
        [Step(2)] internal string FamilyName { get; set; }
        [Step(3)] private string GivenName => null;
        [Step(4)] private object MiddleNames => null;
        [Step(5)] private object PrefixTitles => null;
        [Step(6)] private object SuffixTitles => null;
        [Step(7)] private object Roles => null;
        [Step(8)] private object Addresses => null;
    }

    /// <summary>An organisation.</summary>
    public class IfcOrganization : PersistEntity
    {
        [Step(1)] private string Id => null;
        [Step(2, Mandatory = true)] internal string Name { get; set; }
        [Step(3)] private string Description => null;
        [Step(4)] private object Roles => null;
        [Step(5)] private object Addresses => null;
    }

    /// <summary>A person in an organisation.</summary>
    public class IfcPersonAndOrganization : PersistEntity
    {
        [Step(1, Mandatory = true)] internal IfcPerson ThePerson { get; set; }
        [Step(2, Mandatory = true)] internal IfcOrganization TheOrganization { get; set; }
        [Step(3)] private object Roles => null;
    }

    /// <summary>A postal address.</summary>
    public class IfcPostalAddress : PersistEntity
    {
        [Step(1)] public IfcAddressType? Purpose { get; set; }
        [Step(2)] private string Description => null;
        [Step(3)] private string UserDefinedPurpose => null;
        [Step(4)] private string InternalLocation => null;
        [Step(5)] public ItemSet<string> AddressLines { get; internal set; }
        [Step(6)] private string PostalBox => null;
        [Step(7)] public string Town { get; set; }
        [Step(8)] private string Region => null;
        [Step(9)] public string PostalCode { get; set; }
        [Step(10)] public string Country { get; set; }
    }
}

namespace Xbim.Ifc2x3.MeasureResource
{
    using System.Collections.Generic;
    using System.Linq;
    using Xbim.XbimExtensions;

    /// <summary>The unit kinds.</summary>
    public enum IfcUnitEnum
    {
        /// <summary>
        /// This stub declares only the length unit; the IFC2X3 schema and xBIM define many more
        /// unit kinds.
        /// </summary>
        LENGTHUNIT
    }

    /// <summary>The SI unit names.</summary>
    public enum IfcSIUnitName
    {
        METRE
    }

    /// <summary>The SI prefixes.</summary>
    public enum IfcSIPrefix
    {
        MILLI
    }

    /// <summary>A unit (select).</summary>
    public interface IfcUnit
    {
    }

    /// <summary>A value of a property (select).</summary>
    public interface IfcValue : IExpressValue
    {
    }

    /// <summary>The units of a project.</summary>
    public class IfcUnitAssignment : PersistEntity
    {
        [Step(1, Mandatory = true)] public ItemSet<IfcUnit> Units { get; } = new ItemSet<IfcUnit>();
    }

    /// <summary>An SI unit, with an optional prefix.</summary>
    public class IfcSIUnit : PersistEntity, IfcUnit
    {
        /// <summary>
        /// This stub gives null here, while xBIM derives the dimensional exponents from the unit
        /// type.
        /// </summary>
        [Step(1, Derived = true)] private object Dimensions => null;
        [Step(2, Mandatory = true)] internal IfcUnitEnum UnitType { get; set; }
        [Step(3)] public IfcSIPrefix? Prefix { get; set; }
        [Step(4, Mandatory = true)] public IfcSIUnitName Name { get; set; }
    }

    /// <summary>An identifier.</summary>
    public class IfcIdentifier : IfcValue
    {
        private readonly string m_Value;

        public IfcIdentifier(string value)
        {
            this.m_Value = value;
        }

        /// <inheritdoc/>
        public string StepValue => StepWriter.Text(this.m_Value);
    }

    /// <summary>A boolean.</summary>
    public class IfcBoolean : IfcValue
    {
        private readonly bool m_Value;

        public IfcBoolean(bool value)
        {
            this.m_Value = value;
        }

        /// <inheritdoc/>
        public string StepValue => this.m_Value ? ".T." : ".F.";
    }

    /// <summary>An angle as degrees, minutes, seconds and millionths of a second.</summary>
    public class IfcCompoundPlaneAngleMeasure : IExpressValue
    {
        private readonly List<long> m_Components;

        public IfcCompoundPlaneAngleMeasure(IEnumerable<long> components)
        {
            this.m_Components = components.ToList();
        }

        /// <inheritdoc/>
        public string StepValue => "(" + string.Join(",", this.m_Components) + ")";
    }
}
