using Cad.CyAEC.Model;
using Cad.CyCore.Collections;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.IO;

namespace Cad.PlugIns.IfcExport.Elements
{
    /// <summary>
    /// Writes dormers to an IFC model: their walls as walls, their shapes as roofs.
    /// </summary>
    public static class Dormer
    {
        /// <summary>
        /// Dormer walls are cut by the roofs like every wall; the dormer shapes are roof elements.
        /// </summary>
        public static void BuildDormers(XbimModel model, BaseObjectCollList dormerWalls, IfcBuildingStorey ifcBuildingStorey, BaseObjectCollList roofs,
            BStory story, IfcExportData exportData, BaseObjectCollList dormerShapes, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            Wall.BuildWalls(model, dormerWalls, ifcBuildingStorey, roofs, exportData, presentationLayerAssignment);
            Roof.BuildRoofs(model, ifcBuildingStorey, dormerShapes, exportData, presentationLayerAssignment);
        }
    }
}
