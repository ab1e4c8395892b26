/*
 * Exports walls to an IFC model. BuildWalls visits each BaseWall, and CreateWall builds it as a
 * plan outline extruded by the wall height, cut by a half-space for each roof-shape underside that
 * overlaps the outline and dips below the wall top. The wall's placement lifts everything by the
 * wall's base z. A wall that passes validation is then added to the presentation layer and the
 * storey. After that, its doors, windows and holes are exported, each group only when its types
 * are in the export type selection. A progress dialog advances one step per wall.
 */
using System;
using System.Linq;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Elements.Roof;
using Cad.CyCore;
using Cad.CyCore.Collections;
using Cad.CyGUI;
using Cad.CyMath;
using Cad.CyMath.Collections;
using Cad.CyMath.Geo2D;
using Cad.CyMath.Geo3D;
using Cad.PlugIns.IfcExport.Helper;
using Cad.PlugIns.IfcExport.Resources;
using FenviVan.BatiAEC.Elements.Roof;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.IO;

namespace Cad.PlugIns.IfcExport.Elements
{
    /// <summary>
    /// Writes walls to an IFC model as extruded plan outlines, cut by the roofs above them, each
    /// placed in a storey and a presentation layer, followed by their doors, windows and holes.
    /// </summary>
    public static class Wall
    {
        /// <summary>
        /// Each wall uses two transactions: geometry, then layer and storey links. A wall whose
        /// geometry fails validation is skipped together with its openings.
        /// </summary>
        public static void BuildWalls(XbimModel model, BaseObjectCollList walls, IfcBuildingStorey ifcBuildingStorey,
            BaseObjectCollList roofs, IfcExportData exportData, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // With no walls, no progress dialog is shown.
            if (walls.Count > 0)
            {
                var progressDialog = new CyProgressDialog();
                progressDialog.OverallMaximum = walls.Count;
                progressDialog.OverallText = Strings.strWalls;
                progressDialog.OverallValue = 0;
                progressDialog.ShowBothBars = false;
                progressDialog.Show();

                // Entries that are not BaseWall are passed over.
                foreach (var baseWall in walls.OfType<BaseWall>())
                {
                    var ifcWall = CreateWall(model, baseWall, roofs);

                    progressDialog.OverallText = baseWall.ItemDescription;
                    // Progress moves on before the null check, so a skipped wall still counts as
                    // one step.
                    progressDialog.UpdateOverallProgress(true);

                    if (ifcWall == null) continue;

                    using (var txn = model.BeginTransaction("Add Wall"))
                    {
                        // The body representation built in CreateWall is what goes into the layer.
                        presentationLayerAssignment.AssignedItems.Add(ifcWall.GetFirstShapeRepresentation());
                        ifcBuildingStorey.AddElement(ifcWall);
                        txn.Commit();
                    }

                    if (exportData.TypeSelection.Contains(typeof(BaseDoor)))
                    {
                        Door.BuildDoors(model, baseWall, ifcBuildingStorey, ifcWall, exportData.Points, progressDialog, presentationLayerAssignment);
                    }

                    // Window.BuildWindows runs when either window type is selected.
                    if (exportData.TypeSelection.Contains(typeof(BaseWindow)) || exportData.TypeSelection.Contains(typeof(BaseWindowConstruction)))
                    {
                        Window.BuildWindows(model, baseWall, ifcBuildingStorey, ifcWall, exportData.Points, progressDialog, presentationLayerAssignment);
                    }

                    if (exportData.TypeSelection.Contains(typeof(BaseHole)))
                    {
                        // Only BaseHole children are exported here; other child types go through
                        // the door and window builders.
                        foreach (var hole in baseWall.Children.OfType<BaseHole>())
                        {
                            Buildings.OpeningBuilder.BuildWallOpening(model, hole, baseWall, ifcBuildingStorey, ifcWall);
                        }
                    }
                }

                progressDialog.Close();
                progressDialog = null;
            }
        }

        /// <summary>
        /// Returns the wall only when its transaction validates with zero errors. Otherwise the
        /// transaction is left uncommitted and null is returned.
        /// </summary>
        private static IfcWallStandardCase CreateWall(XbimModel model, BaseWall baseWall, BaseObjectCollList roofs)
        {
            using (var txn = model.BeginTransaction("Create Wall"))
            {
                // All entities for one wall are created in this transaction, so validation covers
                // exactly this wall.
                var ifcWall = model.Instances.New<IfcWallStandardCase>();
                ifcWall.Name = baseWall.ItemDescription;
                ifcWall.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcWall.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                // The plan outline holds plan coordinates, so the placement carries only the base
                // level of the wall.
                Vector2List outline = Rounder.GetRoundedVector2List(baseWall.TopViewEdgesIntersected.Points.Copy());
                double baseZ = Rounder.GetRoundedDouble(baseWall.Transformation.Matrix.Origin.z);

                var profile = model.Instances.New<IfcArbitraryClosedProfileDef>();
                profile.ProfileType = IfcProfileTypeEnum.AREA;
                profile.OuterCurve = Room.BuildPolyline(model, outline);

                var extrudedAreaSolid = model.Instances.New<IfcExtrudedAreaSolid>();
                // The extrusion runs along +Z from a local origin. Since the placement lifts it by
                // baseZ, the solid spans baseZ to baseZ + Height in absolute z.
                extrudedAreaSolid.Depth = baseWall.Height;
                extrudedAreaSolid.SweptArea = profile;
                extrudedAreaSolid.ExtrudedDirection = model.Instances.New<IfcDirection>();
                extrudedAreaSolid.ExtrudedDirection.SetXYZ(0.0, 0.0, 1.0);
                extrudedAreaSolid.Position = model.Instances.New<IfcAxis2Placement3D>();
                extrudedAreaSolid.Position.Location = model.Instances.New<IfcCartesianPoint>();
                extrudedAreaSolid.Position.Location.SetXYZ(0.0, 0.0, 0.0);

                var ifcShapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
                ifcShapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();
                ifcShapeRepresentation.RepresentationIdentifier = "Body";

                // Each roof underside that reaches below the wall top cuts the wall, as for rooms.
                foreach (var roof in roofs.OfType<BaseRoofShape>())
                {
                    // Only the roof's undersides are taken, because they bound the wall from
                    // above.
                    foreach (Poly3 roofGeo in roof.GetSurfaces(RoofStyleBaseProperties.RoofSurfaceFlags.Underside))
                    foreach (Poly2 pgon in Room.IntersectLists(outline, Rounder.GetRoundedVector3List(roofGeo.Points)))
                    {
                        Plane roofSurfacePlane = roofGeo.GetPolygonPlane();
                        // An overlap whose roof heights all lie at or above the wall top leaves
                        // the wall unchanged. For example, baseZ 0, height 2.5 and the roof at 3
                        // at every point means no cut.
                        if (!pgon.Points.Any(a => roofSurfacePlane.GetPointInPlane(a).z < baseZ + baseWall.Height))
                        {
                            continue;
                        }

                        var halfSpaceSolid = model.Instances.New<IfcPolygonalBoundedHalfSpace>();
                        // The boundary limits the half-space to the overlap in plan, so parts of
                        // the wall outside it are not cut.
                        halfSpaceSolid.PolygonalBoundary = Room.BuildPolyline(model, pgon.Points);
                        halfSpaceSolid.Position = model.Instances.New<IfcAxis2Placement3D>();
                        halfSpaceSolid.Position.Location = model.Instances.New<IfcCartesianPoint>();
                        halfSpaceSolid.Position.Location.SetXYZ(0, 0, 0);

                        // The plane lies in the roof underside, moved into the wall's local height.
                        Matrix4 roofMatrix = roofSurfacePlane.CreateInverseMatrix().Inverse();
                        var halfSpaceSurface = model.Instances.New<IfcPlane>();
                        halfSpaceSurface.Position = model.Instances.New<IfcAxis2Placement3D>();
                        halfSpaceSurface.Position.Axis = model.Instances.New<IfcDirection>();
                        // The plane takes the roof plane's normal as its axis and the plane's own
                        // x axis as its reference direction.
                        halfSpaceSurface.Position.Axis.SetXYZ(roofMatrix.ZAxis.x, roofMatrix.ZAxis.y, roofMatrix.ZAxis.z);
                        halfSpaceSurface.Position.RefDirection = model.Instances.New<IfcDirection>();
                        halfSpaceSurface.Position.RefDirection.SetXYZ(roofMatrix.XAxis.x, roofMatrix.XAxis.y, roofMatrix.XAxis.z);
                        halfSpaceSurface.Position.Location = model.Instances.New<IfcCartesianPoint>();
                        // The plane passes through the roof height at the first overlap point,
                        // less baseZ, because the wall placement already adds baseZ. For example,
                        // a roof at 4.2 and baseZ 3 give 1.2.
                        halfSpaceSurface.Position.Location.SetXYZ(pgon.Points[0].x, pgon.Points[0].y, roofSurfacePlane.GetPointInPlane(pgon.Points[0]).z - baseZ);
                        halfSpaceSolid.BaseSurface = halfSpaceSurface;
                        // In IFC, a false flag puts the half-space on the side its plane normal
                        // points to, and that side is what the difference removes.
                        halfSpaceSolid.AgreementFlag = false;

                        // Each cut wraps the result of the previous one.
                        var booleanClippingResult = model.Instances.New<IfcBooleanClippingResult>();
                        booleanClippingResult.Operator = IfcBooleanOperator.DIFFERENCE;
                        // Two overlaps give DIFFERENCE(DIFFERENCE(solid, cut 1), cut 2). Clearing
                        // the items keeps only the outermost result.
                        booleanClippingResult.FirstOperand = ifcShapeRepresentation.Items.Any() ? (IfcBooleanOperand)ifcShapeRepresentation.Items.First : extrudedAreaSolid;
                        booleanClippingResult.SecondOperand = halfSpaceSolid;
                        ifcShapeRepresentation.Items.Clear();
                        ifcShapeRepresentation.RepresentationType = "Clipping";
                        ifcShapeRepresentation.Items.Add(booleanClippingResult);
                    }
                }

                // With no cut, the plain extrusion is the body.
                if (!ifcShapeRepresentation.Items.Any())
                {
                    ifcShapeRepresentation.RepresentationType = "SweptSolid";
                    ifcShapeRepresentation.Items.Add(extrudedAreaSolid);
                }

                var ifcProductDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
                ifcProductDefinitionShape.Representations.Add(ifcShapeRepresentation);
                ifcWall.Representation = ifcProductDefinitionShape;

                var ifcAxis2Placement3D = model.Instances.New<IfcAxis2Placement3D>();
                ifcAxis2Placement3D.Location = model.Instances.New<IfcCartesianPoint>();
                // The placement only lifts the wall to its base; the axes are the world axes, so
                // the outline stays in plan coordinates.
                ifcAxis2Placement3D.Location.SetXYZ(0.0, 0.0, baseZ);
                ifcAxis2Placement3D.RefDirection = model.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.RefDirection.SetXYZ(1.0, 0.0, 0.0);
                ifcAxis2Placement3D.Axis = model.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.Axis.SetXYZ(0.0, 0.0, 1.0);

                var ifcLocalPlacement = model.Instances.New<IfcLocalPlacement>();
                ifcLocalPlacement.RelativePlacement = ifcAxis2Placement3D;
                ifcWall.ObjectPlacement = ifcLocalPlacement;

                // Validation covers only the entities this transaction changed, and its messages
                // go to the console.
                if (model.Validate(txn.Modified(), Console.Out) == 0)
                {
                    txn.Commit();
                    return ifcWall;
                }
            }
            return null;
        }
    }
}
