// Replacement of the IFC toolkit (the Xbim.* namespaces), written from the plug-in's calls:
// the rooted entities (products, relationships, property sets) of IFC2X3 that the export writes.
namespace Xbim.Ifc2x3.Kernel
{
    using Xbim.Ifc2x3.MeasureResource;
    using Xbim.Ifc2x3.PropertyResource;
    using Xbim.Ifc2x3.RepresentationResource;
    using Xbim.Ifc2x3.UtilityResource;
    using Xbim.XbimExtensions;

    /// <summary>An entity with a global id and an owner history.</summary>
    public abstract class IfcRoot : PersistEntity
    {
        [Step(1, Mandatory = true)] public string GlobalId { get; internal set; }
        [Step(2, Mandatory = true)] public IfcOwnerHistory OwnerHistory { get; set; }
        [Step(3)] public string Name { get; set; }
        [Step(4)] public string Description { get; set; }
    }

    /// <summary>An object or type definition.</summary>
    public abstract class IfcObjectDefinition : IfcRoot
    {
    }

    /// <summary>An object.</summary>
    public abstract class IfcObject : IfcObjectDefinition
    {
        [Step(1)] public string ObjectType { get; set; }
    }

    /// <summary>The project: units and representation contexts of the model.</summary>
    public class IfcProject : IfcObject
    {
        [Step(1)] private string LongName => null;
        [Step(2)] private string Phase => null;
        [Step(3, Mandatory = true)] public ItemSet<IfcRepresentationContext> RepresentationContexts { get; } = new ItemSet<IfcRepresentationContext>();
        [Step(4, Mandatory = true)] public IfcUnitAssignment UnitsInContext { get; set; }
    }

    /// <summary>A relationship.</summary>
    public abstract class IfcRelationship : IfcRoot
    {
    }

    /// <summary>A whole made of parts.</summary>
    public class IfcRelAggregates : IfcRelationship
    {
        [Step(1, Mandatory = true)] public IfcObjectDefinition RelatingObject { get; set; }
        [Step(2, Mandatory = true)] public ItemSet<IfcObjectDefinition> RelatedObjects { get; } = new ItemSet<IfcObjectDefinition>();
    }

    /// <summary>Objects that a property set describes.</summary>
    public class IfcRelDefinesByProperties : IfcRelationship
    {
        [Step(1, Mandatory = true)] public ItemSet<IfcObject> RelatedObjects { get; } = new ItemSet<IfcObject>();
        [Step(2, Mandatory = true)] public IfcPropertySetDefinition RelatingPropertyDefinition { get; set; }
    }

    /// <summary>A property set definition.</summary>
    public abstract class IfcPropertySetDefinition : IfcRoot
    {
    }

    /// <summary>A named set of properties.</summary>
    public class IfcPropertySet : IfcPropertySetDefinition
    {
        [Step(1, Mandatory = true)] public ItemSet<IfcProperty> HasProperties { get; } = new ItemSet<IfcProperty>();
    }
}

namespace Xbim.Ifc2x3.ProductExtension
{
    using Xbim.Ifc2x3.ActorResource;
    using Xbim.Ifc2x3.GeometricConstraintResource;
    using Xbim.Ifc2x3.Kernel;
    using Xbim.Ifc2x3.MeasureResource;
    using Xbim.Ifc2x3.RepresentationResource;
    using Xbim.XbimExtensions;

    /// <summary>How a spatial element makes up its whole.</summary>
    public enum IfcElementCompositionEnum
    {
        ELEMENT
    }

    /// <summary>Whether a space is inside or outside.</summary>
    public enum IfcInternalOrExternalEnum
    {
        INTERNAL
    }

    /// <summary>An object with a place and a shape.</summary>
    public abstract class IfcProduct : IfcObject
    {
        [Step(1)] public IfcObjectPlacement ObjectPlacement { get; set; }
        [Step(2)] public IfcProductRepresentation Representation { get; set; }
    }

    /// <summary>A physical element.</summary>
    public abstract class IfcElement : IfcProduct
    {
        [Step(1)] private string Tag => null;
    }

    /// <summary>An element of the building structure.</summary>
    public abstract class IfcBuildingElement : IfcElement
    {
    }

    /// <summary>An element that is not described by a more specific type.</summary>
    public class IfcBuildingElementProxy : IfcBuildingElement
    {
        [Step(1)] public IfcElementCompositionEnum? CompositionType { get; set; }
    }

    /// <summary>A feature that subtracts from an element.</summary>
    public abstract class IfcFeatureElementSubtraction : IfcElement
    {
    }

    /// <summary>An opening in an element.</summary>
    public class IfcOpeningElement : IfcFeatureElementSubtraction
    {
    }

    /// <summary>An element of the spatial structure.</summary>
    public abstract class IfcSpatialStructureElement : IfcProduct
    {
        [Step(1)] public string LongName { get; set; }
        [Step(2, Mandatory = true)] public IfcElementCompositionEnum CompositionType { get; set; }
    }

    /// <summary>The site.</summary>
    public class IfcSite : IfcSpatialStructureElement
    {
        [Step(1)] public IfcCompoundPlaneAngleMeasure RefLatitude { get; set; }
        [Step(2)] public IfcCompoundPlaneAngleMeasure RefLongitude { get; set; }
        [Step(3)] private double? RefElevation => null;
        [Step(4)] private string LandTitleNumber => null;
        [Step(5)] private IfcPostalAddress SiteAddress => null;
    }

    /// <summary>A building.</summary>
    public class IfcBuilding : IfcSpatialStructureElement
    {
        [Step(1)] private double? ElevationOfRefHeight => null;
        [Step(2)] private double? ElevationOfTerrain => null;
        [Step(3)] public IfcPostalAddress BuildingAddress { get; set; }
    }

    /// <summary>A storey of a building.</summary>
    public class IfcBuildingStorey : IfcSpatialStructureElement
    {
        [Step(1)] public double? Elevation { get; set; }
    }

    /// <summary>A room.</summary>
    public class IfcSpace : IfcSpatialStructureElement
    {
        [Step(1, Mandatory = true)] public IfcInternalOrExternalEnum InteriorOrExteriorSpace { get; set; }
        [Step(2)] private double? ElevationWithFlooring => null;
    }

    /// <summary>Elements contained in a spatial element.</summary>
    public class IfcRelContainedInSpatialStructure : IfcRelationship
    {
        [Step(1, Mandatory = true)] public ItemSet<IfcProduct> RelatedElements { get; } = new ItemSet<IfcProduct>();
        [Step(2, Mandatory = true)] public IfcSpatialStructureElement RelatingStructure { get; set; }
    }

    /// <summary>An opening that voids an element.</summary>
    public class IfcRelVoidsElement : IfcRelationship
    {
        [Step(1, Mandatory = true)] public IfcElement RelatingBuildingElement { get; set; }
        [Step(2, Mandatory = true)] public IfcFeatureElementSubtraction RelatedOpeningElement { get; set; }
    }

    /// <summary>An element that fills an opening.</summary>
    public class IfcRelFillsElement : IfcRelationship
    {
        [Step(1, Mandatory = true)] public IfcOpeningElement RelatingOpeningElement { get; set; }
        [Step(2, Mandatory = true)] public IfcElement RelatedBuildingElement { get; set; }
    }
}

namespace Xbim.Ifc2x3.SharedBldgElements
{
    using Xbim.Ifc2x3.ProductExtension;
    using Xbim.XbimExtensions;

    /// <summary>The kind of a slab.</summary>
    public enum IfcSlabTypeEnum
    {
        FLOOR,
        USERDEFINED
    }

    /// <summary>The shape of a roof.</summary>
    public enum IfcRoofTypeEnum
    {
        NOTDEFINED
    }

    /// <summary>The shape of a stair.</summary>
    public enum IfcStairTypeEnum
    {
        NOTDEFINED
    }

    /// <summary>A wall.</summary>
    public abstract class IfcWall : IfcBuildingElement
    {
    }

    /// <summary>A straight wall of constant thickness.</summary>
    public class IfcWallStandardCase : IfcWall
    {
    }

    /// <summary>A slab.</summary>
    public class IfcSlab : IfcBuildingElement
    {
        [Step(1)] public IfcSlabTypeEnum? PredefinedType { get; set; }
    }

    /// <summary>A beam.</summary>
    public class IfcBeam : IfcBuildingElement
    {
    }

    /// <summary>A column.</summary>
    public class IfcColumn : IfcBuildingElement
    {
    }

    /// <summary>A door.</summary>
    public class IfcDoor : IfcBuildingElement
    {
        [Step(1)] public double? OverallHeight { get; set; }
        [Step(2)] public double? OverallWidth { get; set; }
    }

    /// <summary>A window.</summary>
    public class IfcWindow : IfcBuildingElement
    {
        [Step(1)] public double? OverallHeight { get; set; }
        [Step(2)] public double? OverallWidth { get; set; }
    }

    /// <summary>A roof.</summary>
    public class IfcRoof : IfcBuildingElement
    {
        [Step(1, Mandatory = true)] private IfcRoofTypeEnum ShapeType => IfcRoofTypeEnum.NOTDEFINED;
    }

    /// <summary>A stair.</summary>
    public class IfcStair : IfcBuildingElement
    {
        [Step(1, Mandatory = true)] private IfcStairTypeEnum ShapeType => IfcStairTypeEnum.NOTDEFINED;
    }
}
