// Replacement of the IFC toolkit (the Xbim.* namespaces), written from the plug-in's calls.
// No registry serves the toolkit; this is a small working model of IFC2X3 instances with
// transactions, validation and an ISO 10303-21 writer.
namespace Xbim.IO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Xbim.Ifc2x3.ActorResource;
    using Xbim.Ifc2x3.Extensions;
    using Xbim.Ifc2x3.GeometryResource;
    using Xbim.Ifc2x3.Kernel;
    using Xbim.Ifc2x3.MeasureResource;
    using Xbim.Ifc2x3.RepresentationResource;
    using Xbim.Ifc2x3.UtilityResource;
    using Xbim.XbimExtensions;

    /// <summary>
    /// The storage formats a model can be saved in.
    /// </summary>
    public enum XbimStorageType
    {
        IFC
    }

    /// <summary>
    /// An IFC2X3 model held in memory.
    /// </summary>
    public class XbimModel : IDisposable
    {
        private readonly XbimInstanceCollection m_Instances;
        private readonly Stack<XbimReadWriteTransaction> m_Transactions = new Stack<XbimReadWriteTransaction>();
        private IfcOwnerHistory m_OwnerHistory;
        private int m_NextLabel = 1;

        private XbimModel()
        {
            this.m_Instances = new XbimInstanceCollection(this);
        }

        /// <summary>
        /// Creates an empty model that lives in memory only.
        /// </summary>
        public static XbimModel CreateTemporaryModel()
        {
            return new XbimModel();
        }

        /// <summary>
        /// Gets the instances of the model.
        /// </summary>
        public XbimInstanceCollection Instances
        {
            get { return this.m_Instances; }
        }

        /// <summary>
        /// Gets the project made by <see cref="Initialise"/>.
        /// </summary>
        public IfcProject IfcProject { get; private set; }

        /// <summary>
        /// Gets the person and organisation that own new instances.
        /// </summary>
        public IfcPersonAndOrganization DefaultOwningUser { get; private set; }

        /// <summary>
        /// Gets the application that owns new instances.
        /// </summary>
        public IfcApplication DefaultOwningApplication { get; private set; }

        /// <summary>
        /// Makes the owner history, the project, its length unit (millimetre) and its 3D model context.
        /// </summary>
        public void Initialise(string userName, string organisationName, string applicationName, string developerName, string version)
        {
            var organisation = this.m_Instances.New<IfcOrganization>(o => o.Name = organisationName);
            this.DefaultOwningUser = this.m_Instances.New<IfcPersonAndOrganization>(p =>
            {
                p.ThePerson = this.m_Instances.New<IfcPerson>(x => x.FamilyName = userName);
                p.TheOrganization = organisation;
            });
            this.DefaultOwningApplication = this.m_Instances.New<IfcApplication>(a =>
            {
                a.ApplicationDeveloper = developerName == organisationName ? organisation : this.m_Instances.New<IfcOrganization>(o => o.Name = developerName);
                a.Version = version;
                a.ApplicationFullName = applicationName;
                a.ApplicationIdentifier = applicationName;
            });
            this.m_OwnerHistory = this.m_Instances.New<IfcOwnerHistory>(h =>
            {
                h.OwningUser = this.DefaultOwningUser;
                h.OwningApplication = this.DefaultOwningApplication;
                h.CreationDate = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            });

            var units = this.m_Instances.New<IfcUnitAssignment>();
            units.Units.Add(this.m_Instances.New<IfcSIUnit>(u =>
            {
                u.UnitType = IfcUnitEnum.LENGTHUNIT;
                u.Prefix = IfcSIPrefix.MILLI;
                u.Name = IfcSIUnitName.METRE;
            }));

            var origin = this.m_Instances.New<IfcAxis2Placement3D>();
            origin.Location = this.m_Instances.New<IfcCartesianPoint>(p => p.SetXYZ(0, 0, 0));
            var context = this.m_Instances.New<IfcGeometricRepresentationContext>(c =>
            {
                c.ContextType = "Model";
                c.CoordinateSpaceDimension = 3;
                c.Precision = 1e-5;
                c.WorldCoordinateSystem = origin;
            });

            this.IfcProject = this.m_Instances.New<IfcProject>();
            this.IfcProject.UnitsInContext = units;
            this.IfcProject.RepresentationContexts.Add(context);
        }

        /// <summary>
        /// Starts a transaction; instances made while it is open belong to it.
        /// </summary>
        public XbimReadWriteTransaction BeginTransaction(string name)
        {
            var transaction = new XbimReadWriteTransaction(this);
            this.m_Transactions.Push(transaction);
            return transaction;
        }

        /// <summary>
        /// Validates the given instances and writes one line per error.
        /// </summary>
        /// <returns>The number of errors.</returns>
        public int Validate(IEnumerable instances, TextWriter output)
        {
            return this.Validate(instances, output, ValidationFlags.Properties);
        }

        /// <summary>
        /// Validates the given instances: every mandatory attribute must be set and every
        /// mandatory list must hold an item. Writes one line per error.
        /// </summary>
        /// <returns>The number of errors.</returns>
        public int Validate(IEnumerable instances, TextWriter output, ValidationFlags flags)
        {
            int errors = 0;
            foreach (PersistEntity entity in instances.OfType<PersistEntity>())
            {
                foreach (var attribute in StepAttribute.Of(entity.GetType()).Where(a => a.Mandatory))
                {
                    object value = attribute.Property.GetValue(entity, null);
                    bool empty = value is ICollection list && list.Count == 0;
                    if (value == null || empty)
                    {
                        output.WriteLine("#{0} {1}: mandatory attribute {2} is {3}", entity.EntityLabel, entity.GetType().Name.ToUpperInvariant(), attribute.Property.Name, empty ? "empty" : "not set");
                        errors++;
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// The replacement keeps no cached unit factors, so a unit change needs nothing reloaded.
        /// </summary>
        public void ReloadModelFactors()
        {
        }

        /// <summary>
        /// Writes the model to a file.
        /// </summary>
        public void SaveAs(string fileName, XbimStorageType storageType)
        {
            using (var writer = new StreamWriter(fileName, false, new System.Text.UTF8Encoding(false)))
            {
                StepWriter.Write(this.m_Instances, Path.GetFileName(fileName), writer);
            }
        }

        /// <summary>
        /// Closes the model and drops its instances.
        /// </summary>
        public void Close()
        {
            this.m_Instances.Clear();
        }

        /// <summary>
        /// Disposes the model.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }

        internal void Created(PersistEntity entity)
        {
            entity.EntityLabel = this.m_NextLabel++;
            entity.ModelOf = this;
            if (entity is IfcRoot root)
            {
                root.GlobalId = GlobalId.New();
                root.OwnerHistory = this.m_OwnerHistory;
            }
            if (this.m_Transactions.Count > 0)
            {
                this.m_Transactions.Peek().Created.Add(entity);
            }
        }

        internal void Ended(XbimReadWriteTransaction transaction, bool committed)
        {
            if (this.m_Transactions.Count > 0 && this.m_Transactions.Peek() == transaction)
            {
                this.m_Transactions.Pop();
            }
            if (committed && this.m_Transactions.Count > 0)
            {
                this.m_Transactions.Peek().Created.AddRange(transaction.Created);
            }
            else if (!committed)
            {
                this.m_Instances.Remove(transaction.Created);
            }
        }
    }

    /// <summary>
    /// A transaction on a model. Disposed without <see cref="Commit"/>, it takes every instance
    /// made in it out of the model.
    /// </summary>
    public class XbimReadWriteTransaction : IDisposable
    {
        private readonly XbimModel m_Model;
        private bool m_Ended;

        internal XbimReadWriteTransaction(XbimModel model)
        {
            this.m_Model = model;
        }

        internal List<PersistEntity> Created { get; } = new List<PersistEntity>();

        /// <summary>
        /// Gets the instances made in this transaction.
        /// </summary>
        public IEnumerable<PersistEntity> Modified()
        {
            return this.Created.ToList();
        }

        /// <summary>
        /// Keeps what was made in this transaction.
        /// </summary>
        public void Commit()
        {
            if (!this.m_Ended)
            {
                this.m_Ended = true;
                this.m_Model.Ended(this, true);
            }
        }

        /// <summary>
        /// Ends the transaction; without a commit its instances are taken out again.
        /// </summary>
        public void Dispose()
        {
            if (!this.m_Ended)
            {
                this.m_Ended = true;
                this.m_Model.Ended(this, false);
            }
        }
    }

    /// <summary>
    /// The instances of a model in the order they were made.
    /// </summary>
    public class XbimInstanceCollection : IEnumerable<PersistEntity>
    {
        private readonly XbimModel m_Model;
        private readonly List<PersistEntity> m_Items = new List<PersistEntity>();

        internal XbimInstanceCollection(XbimModel model)
        {
            this.m_Model = model;
        }

        /// <summary>
        /// Makes a new instance in the model.
        /// </summary>
        public T New<T>() where T : PersistEntity, new()
        {
            var entity = new T();
            this.m_Items.Add(entity);
            this.m_Model.Created(entity);
            return entity;
        }

        /// <summary>
        /// Makes a new instance in the model and initialises it.
        /// </summary>
        public T New<T>(Action<T> initialise) where T : PersistEntity, new()
        {
            T entity = this.New<T>();
            initialise(entity);
            return entity;
        }

        /// <summary>
        /// Gets the instances of a type.
        /// </summary>
        public IEnumerable<T> OfType<T>()
        {
            return this.m_Items.OfType<T>();
        }

        internal void Remove(IEnumerable<PersistEntity> entities)
        {
            var removed = new HashSet<PersistEntity>(entities);
            this.m_Items.RemoveAll(removed.Contains);
        }

        internal void Clear()
        {
            this.m_Items.Clear();
        }

        /// <inheritdoc/>
        public IEnumerator<PersistEntity> GetEnumerator()
        {
            return this.m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// The 22-character IFC form of a GUID.
    /// </summary>
    internal static class GlobalId
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        internal static string New()
        {
            // 128 bits: the first character carries the top 2 bits, each further one 6 bits.
            string hex = Guid.NewGuid().ToString("N");
            var bits = new System.Text.StringBuilder("0000");
            foreach (char c in hex)
            {
                bits.Append(Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0'));
            }
            var id = new char[22];
            for (int i = 0; i < 22; i++)
            {
                id[i] = Digits[Convert.ToInt32(bits.ToString(i * 6, 6), 2)];
            }
            return new string(id);
        }
    }
}
