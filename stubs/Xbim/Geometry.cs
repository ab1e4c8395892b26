// Replacement of the IFC toolkit (the Xbim.* namespaces), written from the plug-in's calls:
// the geometry, topology and profile entities of IFC2X3 that the export writes.
namespace Xbim.Ifc2x3.GeometryResource
{
    using Xbim.XbimExtensions;

    /// <summary>An item of a representation.</summary>
    public abstract class IfcRepresentationItem : PersistEntity
    {
    }

    /// <summary>A geometric item of a representation.</summary>
    public abstract class IfcGeometricRepresentationItem : IfcRepresentationItem
    {
    }

    /// <summary>A point given by two or three coordinates.</summary>
    public class IfcCartesianPoint : IfcGeometricRepresentationItem
    {
        [Step(1, Mandatory = true)] public ItemSet<double> Coordinates { get; } = new ItemSet<double>();

        /// <summary>Sets the first coordinate.</summary>
        public double X { set => this.Set(0, value); }

        /// <summary>Sets the second coordinate.</summary>
        public double Y { set => this.Set(1, value); }

        /// <summary>Sets the third coordinate; setting it makes the point 3D.</summary>
        public double Z { set => this.Set(2, value); }

        private void Set(int index, double value)
        {
            while (this.Coordinates.Count <= index)
            {
                this.Coordinates.Add(0.0);
            }
            this.Coordinates[index] = value;
        }
    }

    /// <summary>A direction given by two or three ratios.</summary>
    public class IfcDirection : IfcGeometricRepresentationItem
    {
        [Step(1, Mandatory = true)] public ItemSet<double> DirectionRatios { get; } = new ItemSet<double>();

        /// <summary>Sets the first ratio.</summary>
        public double X { set => this.Set(0, value); }

        /// <summary>Sets the second ratio.</summary>
        public double Y { set => this.Set(1, value); }

        private void Set(int index, double value)
        {
            while (this.DirectionRatios.Count <= index)
            {
                this.DirectionRatios.Add(0.0);
            }
            this.DirectionRatios[index] = value;
        }
    }

    /// <summary>A placement in 2D or 3D (select).</summary>
    public interface IfcAxis2Placement
    {
    }

    /// <summary>A placement: a location.</summary>
    public abstract class IfcPlacement : IfcGeometricRepresentationItem
    {
        [Step(1, Mandatory = true)] public IfcCartesianPoint Location { get; set; }
    }

    /// <summary>A 3D placement: location, Z axis and X direction.</summary>
    public class IfcAxis2Placement3D : IfcPlacement, IfcAxis2Placement
    {
        [Step(1)] public IfcDirection Axis { get; set; }
        [Step(2)] public IfcDirection RefDirection { get; set; }
    }

    /// <summary>A 2D placement: location and X direction.</summary>
    public class IfcAxis2Placement2D : IfcPlacement, IfcAxis2Placement
    {
        [Step(1)] public IfcDirection RefDirection { get; set; }
    }

    /// <summary>A curve.</summary>
    public abstract class IfcCurve : IfcGeometricRepresentationItem
    {
    }

    /// <summary>A curve with ends.</summary>
    public abstract class IfcBoundedCurve : IfcCurve
    {
    }

    /// <summary>Straight segments through points.</summary>
    public class IfcPolyline : IfcBoundedCurve
    {
        [Step(1, Mandatory = true)] public ItemSet<IfcCartesianPoint> Points { get; } = new ItemSet<IfcCartesianPoint>();
    }

    /// <summary>A surface.</summary>
    public abstract class IfcSurface : IfcGeometricRepresentationItem
    {
    }

    /// <summary>A plane through the location of its position, normal to its axis.</summary>
    public class IfcPlane : IfcSurface
    {
        [Step(1, Mandatory = true)] public IfcAxis2Placement3D Position { get; set; }
    }
}

namespace Xbim.Ifc2x3.GeometricConstraintResource
{
    using Xbim.Ifc2x3.GeometryResource;
    using Xbim.XbimExtensions;

    /// <summary>The placement of a product.</summary>
    public abstract class IfcObjectPlacement : PersistEntity
    {
    }

    /// <summary>A placement relative to another placement, or to the world.</summary>
    public class IfcLocalPlacement : IfcObjectPlacement
    {
        [Step(1)] private IfcObjectPlacement PlacementRelTo => null;
        [Step(2, Mandatory = true)] public IfcAxis2Placement RelativePlacement { get; set; }
    }
}

namespace Xbim.Ifc2x3.TopologyResource
{
    using Xbim.Ifc2x3.GeometryResource;
    using Xbim.XbimExtensions;

    /// <summary>A topological item.</summary>
    public abstract class IfcTopologicalRepresentationItem : IfcRepresentationItem
    {
    }

    /// <summary>A closed set of faces.</summary>
    public class IfcClosedShell : IfcTopologicalRepresentationItem
    {
        [Step(1, Mandatory = true)] public ItemSet<IfcFace> CfsFaces { get; } = new ItemSet<IfcFace>();
    }

    /// <summary>A face bounded by loops.</summary>
    public class IfcFace : IfcTopologicalRepresentationItem
    {
        [Step(1, Mandatory = true)] public ItemSet<IfcFaceOuterBound> Bounds { get; } = new ItemSet<IfcFaceOuterBound>();
    }

    /// <summary>The outer bound of a face.</summary>
    public class IfcFaceOuterBound : IfcTopologicalRepresentationItem
    {
        [Step(1, Mandatory = true)] public IfcLoop Bound { get; set; }
        [Step(2, Mandatory = true)] private bool Orientation => true;
    }

    /// <summary>A loop.</summary>
    public abstract class IfcLoop : IfcTopologicalRepresentationItem
    {
    }

    /// <summary>A loop through points.</summary>
    public class IfcPolyLoop : IfcLoop
    {
        [Step(1, Mandatory = true)] public ItemSet<IfcCartesianPoint> Polygon { get; } = new ItemSet<IfcCartesianPoint>();
    }
}

namespace Xbim.Ifc2x3.ProfileResource
{
    using Xbim.Ifc2x3.GeometryResource;
    using Xbim.XbimExtensions;

    /// <summary>Whether a profile is an area or a curve.</summary>
    public enum IfcProfileTypeEnum
    {
        AREA
    }

    /// <summary>A 2D profile.</summary>
    public abstract class IfcProfileDef : PersistEntity
    {
        [Step(1, Mandatory = true)] public IfcProfileTypeEnum ProfileType { get; set; }
        [Step(2)] private string ProfileName => null;
    }

    /// <summary>A profile bounded by a closed curve.</summary>
    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        [Step(1, Mandatory = true)] public IfcCurve OuterCurve { get; set; }
    }

    /// <summary>A profile given by parameters around a position.</summary>
    public abstract class IfcParameterizedProfileDef : IfcProfileDef
    {
        [Step(1, Mandatory = true)] public IfcAxis2Placement2D Position { get; set; }
    }

    /// <summary>A rectangle centred on its position.</summary>
    public class IfcRectangleProfileDef : IfcParameterizedProfileDef
    {
        [Step(1, Mandatory = true)] public double XDim { get; set; }
        [Step(2, Mandatory = true)] public double YDim { get; set; }
    }

    /// <summary>A circle centred on its position.</summary>
    public class IfcCircleProfileDef : IfcParameterizedProfileDef
    {
        [Step(1, Mandatory = true)] public double Radius { get; set; }
    }
}

namespace Xbim.Ifc2x3.GeometricModelResource
{
    using Xbim.Ifc2x3.GeometryResource;
    using Xbim.Ifc2x3.ProfileResource;
    using Xbim.Ifc2x3.TopologyResource;
    using Xbim.XbimExtensions;

    /// <summary>The operator of a boolean result.</summary>
    public enum IfcBooleanOperator
    {
        DIFFERENCE
    }

    /// <summary>An operand of a boolean result (select).</summary>
    public interface IfcBooleanOperand
    {
    }

    /// <summary>A profile swept along its position's Z axis.</summary>
    public class IfcExtrudedAreaSolid : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        [Step(1, Mandatory = true)] public IfcProfileDef SweptArea { get; set; }
        [Step(2, Mandatory = true)] public IfcAxis2Placement3D Position { get; set; }
        [Step(3, Mandatory = true)] public IfcDirection ExtrudedDirection { get; set; }
        [Step(4, Mandatory = true)] public double Depth { get; set; }
    }

    /// <summary>A solid bounded by planar faces.</summary>
    public class IfcFacetedBrep : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        [Step(1, Mandatory = true)] public IfcClosedShell Outer { get; set; }
    }

    /// <summary>The first operand less the second.</summary>
    public class IfcBooleanClippingResult : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        [Step(1, Mandatory = true)] public IfcBooleanOperator Operator { get; set; }
        [Step(2, Mandatory = true)] public IfcBooleanOperand FirstOperand { get; set; }
        [Step(3, Mandatory = true)] public IfcBooleanOperand SecondOperand { get; set; }
    }

    /// <summary>The half space on one side of a plane, bounded by an extruded polygon.</summary>
    public class IfcPolygonalBoundedHalfSpace : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        [Step(1, Mandatory = true)] public IfcSurface BaseSurface { get; set; }
        [Step(2, Mandatory = true)] public bool AgreementFlag { get; set; }
        [Step(3, Mandatory = true)] public IfcAxis2Placement3D Position { get; set; }
        [Step(4, Mandatory = true)] public IfcBoundedCurve PolygonalBoundary { get; set; }
    }
}
