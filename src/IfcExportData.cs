namespace Cad.PlugIns.IfcExport
{
    using System;
    using System.Linq;
    using PlugIns.IfcExport.Resources;
    using CyGUI.Base;
    using CyCore.V2D;
    using System.Runtime.Serialization;
    using CyCore;
    using CyCore.Collections;
    using CyCore.Graphics3D;
    using CyAEC.Elements;
    using FenviVan.BatiAEC.Elements.Roof;
    using Cad.PlugIns.SurfaceEditor;
    using CyUtil;
    using System.Collections.Generic;
    using CyMath;
    using Xbim.Ifc2x3.GeometryResource;
    using System.IO;

    /// <summary>
    /// C#-file containing the data, required for the IfcExport CyDialog.
    /// </summary>
    [Serializable]
    public class IfcExportData : CyDialogData, ICyDialogDefaultsProvider
    {
        #region Fields

        private IfcFileType m_FileType;
        private FoilSelectionList m_FoilSelection;
        private TypeList m_TypeSelection;

        private Categories m_CategorySelection;

        /// <summary>
        /// List that holds the collected V2DObjects as selection depending entities of implisit conversion.
        /// </summary>
        private V2DObjectList m_SelectedV2DObjects;

        /// <summary>
        /// Dictionary of formated geometric points, contains all extruded solid top points as read data.
        /// </summary>
        private Dictionary<Vector3, IfcCartesianPoint> m_Points = new Dictionary<Vector3, IfcCartesianPoint>();

        /// <summary>
        /// Reference ViewMan2D object.
        /// </summary>
        private ViewMan2D m_RefViewMan;

        #endregion

        #region Constructor

        /// <summary>
        /// Dialogdata constructor.
        /// </summary>
        /// <param name="viewMan2D">Reference ViewMan2D object.</param>
        public IfcExportData(ViewMan2D viewMan2D)
        {
            // The list comes from the live document, and only the foils excluded in the current
            // view are deselected below, so every other foil starts out selected.
            this.m_FoilSelection = viewMan2D.ViewManDoc.GetFoilSelectionList(false);

            // Only objects whose runtime type, or whose mapped base type in
            // Application.InternalDict, appears in this list pass the filter in
            // CreateSelectedEntities.
            this.m_TypeSelection = new TypeList
            {
                typeof(BaseBearer),
                typeof(BaseWall),
                typeof(BaseFloor),
                typeof(BaseDoor),
                typeof(BaseWindow),
                typeof(BaseWindowConstruction),
                typeof(BaseHole),
                typeof(BaseCeiling),
                typeof(BaseDormerShape),
                typeof(BaseStair),
                typeof(BaseSupport),
                typeof(BaseSolidConstruction),
                typeof(BaseSurface),
                typeof(BaseRoofShape),
                typeof(BaseRoofWindow),
                typeof(BMeshObject)
            };

            this.m_CategorySelection = new Categories();

            // Each category is looked up once per type and added only when it is not already
            // present, so types sharing a category produce a single entry.
            foreach (var item in this.m_TypeSelection)
            {
                if (!this.m_CategorySelection.ContainsCategory(Application.Categories.FindCategoryByType(item)))
                {
                    this.m_CategorySelection.AddCategory(Application.Categories.FindCategoryByType(item));
                }
            }

            foreach (BFoil foil in viewMan2D.ViewVisibilities.ExcludedFoils.OfType<BFoil>().Where(x => x != null))
            {
                this.m_FoilSelection.SetSelected(foil, false);
            }

            // The clone gets every view map of the source and then has its exclusions cleared, so
            // the export can reach objects hidden in the user's view while that view stays
            // unchanged.
            this.m_RefViewMan = (ViewMan2D)viewMan2D.Clone();
            foreach (IViewMap item in viewMan2D)
            {
                this.m_RefViewMan.Add(item);
            }

            // Both exclusion lists are cleared before InsertAllObjects so that every object is
            // inserted; foil filtering then happens only through m_FoilSelection.
            this.m_RefViewMan.ViewVisibilities.ExcludedBaseObjectTypes.Clear();
            this.m_RefViewMan.ViewVisibilities.ExcludedFoils.Clear();

            this.m_RefViewMan.InsertAllObjects();
        }

        /// <summary>
        /// Dialogdata copy constructor.
        /// </summary>
        /// <param name="source">IfcExportData source object.</param>
        /// <exception cref="BaseArgumentNullException">
        /// Thrown when one or more required arguments are
        /// null.
        /// </exception>
        public IfcExportData(IfcExportData source) : base(source)
        {
            // This check runs after base(source) has already been called with the same argument.
            if (source == null)
            {
                throw new BaseArgumentNullException("source");
            }

            // The copy runs from source into this, so the new instance shares the source's
            // category selection, selected objects and reference view but gets its own foil and
            // type lists.
            source.CopyValuesInto(this);
        }

        /// <summary>
        /// Deserializationconstructor.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Streaming context.</param>
        protected IfcExportData(SerializationInfo info, StreamingContext context)
        {
            // Only the four selection values are restored; m_RefViewMan and m_SelectedV2DObjects
            // stay null, so EntityCount returns 0 and CreateSelectedEntities cannot run until they
            // are set again.
            this.m_FileType = (IfcFileType)info.GetValue("FileType", typeof(IfcFileType));
            this.m_FoilSelection = (FoilSelectionList)info.GetValue("FoilSelection", typeof(FoilSelectionList));
            this.m_TypeSelection = (TypeList)info.GetValue("TypeSelection", typeof(TypeList));
            this.m_CategorySelection = (Categories)info.GetValue("CategorySelection", typeof(Categories));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the title, which shows up at the dialog's top position.
        /// </summary>
        public override string DialogTitle
        {
            get { return Strings.strIfcExportData; }
        }

        /// <summary>
        /// Gets or sets which IfcFileType is selected.
        /// </summary>
        public IfcFileType FileType
        {
            get { return this.m_FileType; }
            set { this.m_FileType = value; }
        }

        /// <summary>
        /// Gets which IFoil objects are selected for export.
        /// </summary>
        public FoilSelectionList FoilSelection
        {
            get { return this.m_FoilSelection; }
        }

        /// <summary>
        /// Gets which entity types of those objects are selected for export.
        /// </summary>
        public TypeList TypeSelection
        {
            get { return this.m_TypeSelection; }
        }

        /// <summary>
        /// Gets the selected V2DObjects by filtering by foil and type selection lists.
        /// </summary>
        /// <remarks>
        /// Only available after first call of ReadDefaults().
        /// </remarks>
        public V2DObjectList SelectedV2DObjects
        {
            get { return this.m_SelectedV2DObjects; }
        }

        /// <summary>
        /// Gets how many V2DObjects this DocumentData is holding (via the one) ViewmanDocument.
        /// </summary>
        public int EntityCount
        {
            get
            {
                // A null reference view or dictionary counts as empty rather than throwing, so
                // IsEmpty is also true for an instance built by deserialization.
                if (this.m_RefViewMan?.ObjectV2DDictionary == null)
                {
                    return 0;
                }

                int count = 0;
                foreach (var item in this.m_RefViewMan.ObjectV2DDictionary)
                {
                    count += item.Value.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// Gets number of selected objects.
        /// </summary>
        public int SelectedEntityCount
        {
            get
            {
                if (this.m_SelectedV2DObjects == null)
                {
                    return 0;
                }
                else
                {
                    return this.m_SelectedV2DObjects.Count;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the DocumentData contains at least one object and thus is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return (this.EntityCount == 0); }
        }

        /// <summary>
        /// Gets scale of reference ViewMan2D.
        /// </summary>
        /// <value>Double value of current document view's scale.</value>
        public double ViewManScale
        {
            // When no reference view exists the scale falls back to 50.0.
            get { return this.m_RefViewMan?.Scale ?? 50.0; }
        }

        /// <summary>
        /// Gets reference ViewMan2D object.
        /// </summary>
        internal ViewMan2D RefViewMan
        {
            get { return this.m_RefViewMan; }
        }

        #endregion

        #region Methode

        /// <summary>
        /// Method for initializing with default values.
        /// </summary>
        /// <remarks>
        /// Values both from CyConfig.xml and from registry keys configuration db needed and get parsed.
        /// </remarks>
        public void Initialize()
        {
            // Defaults are read before the selection is built; with no configuration category the
            // file type keeps its current value and the selection is still created.
            ReadDefaults(new CyDialogDefaultsEventArgs(this, false));
            this.CreateSelectedEntities();
        }

        /// <summary>
        /// Gets the type of the dialog class.
        /// </summary>
        public override Type DialogType
        {
            get { return (typeof(IfcExportDialog)); }
        }

        /// <summary>
        /// Container of unique Vector3.
        /// </summary>
        public Dictionary<Vector3, IfcCartesianPoint> Points
        {
            get { return this.m_Points; }
            set { this.m_Points = value; }
        }

        /// <summary>
        /// Categories of file, which should be exported.
        /// </summary>
        public Categories CategorySelection
        {
            get { return this.m_CategorySelection; }
            set { this.m_CategorySelection = value; }
        }

        /// <summary>
        /// Copies the values from this data object to another.
        /// </summary>
        /// <param name="destination">The CyDialogData to copy the values to.</param>
        /// <exception cref="BaseArgumentNullException">
        /// Thrown when one or more required arguments are
        /// null.
        /// </exception>
        /// <exception cref="BaseArgumentException">
        /// Thrown when one or more arguments have unsupported or
        /// illegal values.
        /// </exception>
        public override void CopyValuesTo(CyDialogData destination)
        {
            if (destination == null)
            {
                throw new BaseArgumentNullException("destination");
            }

            // Copying onto itself returns early, which skips the list copies that CopyValuesInto
            // would otherwise make.
            if (destination == this)
            {
                return;
            }

            IfcExportData ifcExportData = destination as IfcExportData;
            if (ifcExportData == null)
            {
                throw new BaseArgumentException("Parameter has not type 'IfcExportData'.", "destination");
            }

            this.CopyValuesInto(ifcExportData);
        }

        /// <summary>
        /// Reads the default values from the eventArgs.
        /// </summary>
        /// <param name="eventArgs">Event arguments containing the relevant configuration category.</param>
        /// <returns>True if all defaults were read properly, False otherwise.</returns>
        public bool ReadDefaults(CyDialogDefaultsEventArgs eventArgs)
        {
            var category = eventArgs.ConfigCategory;
            if (category == null)
            {
                return false;
            }

            // A missing or null option leaves the current file type untouched, and the method
            // still returns true.
            var fileTypeOption = category.Options["FileType"];
            if (fileTypeOption != null && fileTypeOption.Value != null)
            {
                this.m_FileType = (IfcFileType)fileTypeOption.Value;
            }

            return true;
        }

        /// <summary>
        /// Writes the default values to the eventArgs.
        /// </summary>
        /// <param name="eventArgs">Event arguments containing the relevant configuration category.</param>
        /// <returns>True if all defaults were written properly, False otherwise.</returns>
        public bool WriteDefaults(CyDialogDefaultsEventArgs eventArgs)
        {
            var category = eventArgs.ConfigCategory;
            if (category == null)
            {
                return false;
            }

            // The second argument to the indexer is passed as true here, while ReadDefaults uses
            // the plain indexer.
            var fileTypeOption = category.Options["FileType", true];
            if (fileTypeOption != null)
            {
                fileTypeOption.Value = this.m_FileType;
            }

            // The result reports whether the configuration could be persisted, not whether the
            // option was found.
            return (category.Configuration.PersistChanges());
        }

        /// <summary>
        /// Creates a deep copy of this IfcExportData.
        /// </summary>
        /// <returns>A the IfcExportData.</returns>
        public override object Clone()
        {
            // CopyValuesInto shares several references, so the category selection, selected
            // objects and reference view are not duplicated by this call.
            return new IfcExportData(this);
        }

        /// <summary>
        /// Populates a given <see cref="SerializationInfo"/> with the data needed to serialize
        /// this IfcExportData object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/>to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("FileType", this.m_FileType);
            info.AddValue("FoilSelection", this.m_FoilSelection);
            info.AddValue("TypeSelection", this.m_TypeSelection);
            info.AddValue("CategorySelection", this.m_CategorySelection);
        }

        #endregion

        #region Helper

        /// <summary>
        /// Creates a collection of objects, that should be exported.
        /// </summary>
        internal void CreateSelectedEntities()
        {
            // The list instance is reused when it already exists, so a holder of
            // SelectedV2DObjects sees the refreshed contents after a later call.
            if (this.m_SelectedV2DObjects == null)
            {
                this.m_SelectedV2DObjects = new V2DObjectList();
            }
            else
            {
                this.m_SelectedV2DObjects.Clear();
            }

            foreach (var item in this.m_RefViewMan.ObjectV2DDictionary)
            {
                // Objects without a foil are always taken; the others only when their foil is
                // selected.
                if (item.Key.Foil == null || this.m_FoilSelection.IsSelected(item.Key.Foil))
                {
                    var itemType = item.Key.GetType();
                    // A type that is not listed directly is skipped when it has no entry in
                    // InternalDict or when its mapped base type is not listed either; a null
                    // mapped base type lets the object through.
                    if (!this.m_TypeSelection.Contains(itemType))
                    {
                        if (!Application.InternalDict.ContainsKey(itemType))
                        {
                            continue;
                        }

                        var baseType = Application.InternalDict[itemType];
                        if (baseType != null && !this.m_TypeSelection.Contains(baseType))
                        {
                            continue;
                        }
                    }

                    V2DObjectCollList editableV2DObjectColl = item.Value;

                    // filter out the containers, save separate
                    V2DObjectList containerList = null;
                    foreach (V2DObject v2DObject in editableV2DObjectColl)
                    {
                        if (v2DObject is IV2DObjectContainer)
                        {
                            if (containerList == null)
                            {
                                containerList = new V2DObjectList();
                            }
                            containerList.Add(v2DObject);
                        }
                    }

                    // handling the containers to create a full colection of objects both standing for their own and for each child
                    if (containerList != null)
                    {
                        // The collection is copied before containers are swapped out, so the
                        // dictionary entry in the reference view is not changed.
                        editableV2DObjectColl = new V2DObjectCollList(item.Value);
                        foreach (V2DObject v2DObject in containerList)
                        {
                            var container = v2DObject as IV2DObjectContainer;
                            if (container != null)
                            {
                                // Each container is replaced by a copy of its children moved into
                                // place by the container's transformation; a container found among
                                // those children is not expanded again.
                                editableV2DObjectColl.Remove(v2DObject);
                                V2DObjectCollList nextList = container.V2DObjects.Copy();
                                nextList.Transform(container.Transformation);
                                editableV2DObjectColl.AddRange(nextList);
                            }
                        }
                    }
                    this.m_SelectedV2DObjects.AddRange(editableV2DObjectColl);
                }
            }
        }

        /// <summary>
        /// Adapting the file's extension.
        /// </summary>
        /// <param name="filePath">String containing file's path.</param>
        /// <returns>Returns a file path string with aligned file type.</returns>
        internal string AdaptExtension(string filePath)
        {
            // The extension comparison ignores case: "plan.IFC" is returned unchanged, "plan"
            // becomes "plan.ifc" and "plan.dwg" becomes "plan.ifc".
            string newExtension = ".ifc";
            string oldExtension = Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(oldExtension))
            {
                return filePath + newExtension;
            }

            if (string.Compare(oldExtension, newExtension, true) == 0)
            {
                return filePath;
            }
            // Only the ending is replaced, so a folder name containing the same text stays.
            return Path.ChangeExtension(filePath, newExtension);
        }

        /// <summary>
        /// Syncs source to destination.
        /// </summary>
        /// <param name="destination">Destination IfcExportData.</param>
        private void CopyValuesInto(IfcExportData destination)
        {
            destination.m_FileType = this.m_FileType;
            // Foil and type lists are copied into new instances; the category selection, selected
            // objects and reference view are shared by reference.
            destination.m_FoilSelection = new FoilSelectionList(this.m_FoilSelection);
            destination.m_TypeSelection = new TypeList(this.m_TypeSelection);
            destination.m_CategorySelection = this.m_CategorySelection;
            destination.m_SelectedV2DObjects = this.m_SelectedV2DObjects;
            destination.m_RefViewMan = this.m_RefViewMan;
        }

        #endregion
    }
}
