// Replacement of the IFC toolkit (the Xbim.* namespaces), written from the plug-in's calls:
// the extension methods the plug-in calls on the entities.
namespace Xbim.Ifc2x3.Extensions
{
    using System.Linq;
    using Xbim.Ifc2x3.ActorResource;
    using Xbim.Ifc2x3.GeometryResource;
    using Xbim.Ifc2x3.Kernel;
    using Xbim.Ifc2x3.ProductExtension;
    using Xbim.Ifc2x3.RepresentationResource;
    using Xbim.XbimExtensions;

    /// <summary>
    /// Helpers on IFC entities.
    /// </summary>
    public static class IfcExtensions
    {
        /// <summary>Makes the point 2D.</summary>
        public static void SetXY(this IfcCartesianPoint point, double x, double y)
        {
            point.Coordinates.Clear();
            point.Coordinates.AddRange(new[] { x, y });
        }

        /// <summary>Makes the point 3D.</summary>
        public static void SetXYZ(this IfcCartesianPoint point, double x, double y, double z)
        {
            point.Coordinates.Clear();
            point.Coordinates.AddRange(new[] { x, y, z });
        }

        /// <summary>Makes the direction 3D.</summary>
        public static void SetXYZ(this IfcDirection direction, double x, double y, double z)
        {
            direction.DirectionRatios.Clear();
            direction.DirectionRatios.AddRange(new[] { x, y, z });
        }

        /// <summary>Gives the placement a new location.</summary>
        public static void SetNewLocation(this IfcAxis2Placement3D placement, double x, double y, double z)
        {
            placement.Location = placement.ModelOf.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(x, y, z));
        }

        /// <summary>Makes the site a part of the project.</summary>
        public static void AddSite(this IfcProject project, IfcSite site)
        {
            Decomposition(project).RelatedObjects.Add(site);
        }

        /// <summary>Makes the storey a part of the building.</summary>
        public static void AddToSpatialDecomposition(this IfcBuilding building, IfcBuildingStorey storey)
        {
            Decomposition(building).RelatedObjects.Add(storey);
        }

        /// <summary>Places the element in the storey, through the storey's one containment relation.</summary>
        public static void AddElement(this IfcBuildingStorey storey, IfcProduct element)
        {
            var relation = storey.ModelOf.Instances.OfType<IfcRelContainedInSpatialStructure>().FirstOrDefault(r => r.RelatingStructure == storey)
                ?? storey.ModelOf.Instances.New<IfcRelContainedInSpatialStructure>(r => r.RelatingStructure = storey);
            relation.RelatedElements.Add(element);
        }

        /// <summary>Gets the 3D model context of the project.</summary>
        public static IfcGeometricRepresentationContext ModelContext(this IfcProject project)
        {
            return project.RepresentationContexts.OfType<IfcGeometricRepresentationContext>().FirstOrDefault(c => c.ContextType == "Model" && c.CoordinateSpaceDimension == 3);
        }

        /// <summary>Gets the first shape representation of the product.</summary>
        public static IfcShapeRepresentation GetFirstShapeRepresentation(this IfcProduct product)
        {
            return product.Representation?.Representations.OfType<IfcShapeRepresentation>().FirstOrDefault();
        }

        /// <summary>Replaces the address lines.</summary>
        public static void SetAddressLines(this IfcPostalAddress address, params string[] lines)
        {
            address.AddressLines = new ItemSet<string>();
            address.AddressLines.AddRange(lines);
        }

        private static IfcRelAggregates Decomposition(IfcObjectDefinition whole)
        {
            return whole.ModelOf.Instances.OfType<IfcRelAggregates>().FirstOrDefault(r => r.RelatingObject == whole)
                ?? whole.ModelOf.Instances.New<IfcRelAggregates>(r => r.RelatingObject = whole);
        }
    }
}
