/*
 * Creates an IfcBuildingStorey with a name and an elevation in its own transaction. The storey
 * gets a local placement at the origin and is added to the building's spatial decomposition.
 */
using Xbim.IO;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.Extensions;

namespace Cad.PlugIns.IfcExport.Elements
{
    public static class Story
    {
        /// <summary>
        /// Creates an IfcBuildingStorey
        /// </summary>
        /// <param name="model"></param>
        /// <param name="ifcBuilding"></param>
        /// <param name="name"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public static IfcBuildingStorey CreateStory(XbimModel model, IfcBuilding ifcBuilding, string name, double level)
        {
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Add Story"))
            {
                IfcBuildingStorey ifcStorey = model.Instances.New<IfcBuildingStorey>();

                ifcStorey.Name = name;
                // The elevation is stored only as an attribute while the placement stays at the
                // origin; spaces built by CreateRoom carry a level in their own placement.
                ifcStorey.Elevation = level;
                ifcStorey.CompositionType = IfcElementCompositionEnum.ELEMENT;

                //setup storey's local coordinate system/placement
                ifcStorey.ObjectPlacement = model.Instances.New<IfcLocalPlacement>();
                IfcLocalPlacement relativeStoreyPlacement = (IfcLocalPlacement)ifcStorey.ObjectPlacement;

                // A relative placement is created only when the new local placement has none, and
                // it is then moved to the origin.
                if (relativeStoreyPlacement.RelativePlacement == null)
                {
                    relativeStoreyPlacement.RelativePlacement = model.Instances.New<IfcAxis2Placement3D>();
                }

                (relativeStoreyPlacement.RelativePlacement as IfcAxis2Placement3D).SetNewLocation(0, 0, 0);
                ifcBuilding.AddToSpatialDecomposition(ifcStorey);

                // Unlike room creation, the storey is committed without a validation step.
                txn.Commit();

                return ifcStorey;
            }
        }

    }
}
