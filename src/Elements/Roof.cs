/*
 * Exports roof elements and their roof windows into an IFC model as faceted
 * boundary-representation solids attached to a building storey. BuildRoofs walks the roof elements
 * under a progress dialog and calls RoofElement to build each IfcRoof in its own transaction. A
 * second transaction then adds that roof's shape representation to the presentation layer and
 * places the roof in the storey. When roof windows are among the selected types, CreateRoofWindow
 * exports each child window and links it to the storey itself. Both builders share a dictionary
 * from rounded vertex positions to IfcCartesianPoint instances, so a vertex already emitted is
 * reused, and they remove their own additions from it when validation fails.
 */
using Cad.CyCore;
using Cad.CyCore.Collections;
using Cad.CyCore.Graphics3D;
using Cad.CyGUI;
using Cad.CyMath.Collections;
using Cad.CyMath.Geo3D;
using Cad.CyVisu.Public;
using Cad.PlugIns.IfcExport.Helper;
using Cad.PlugIns.IfcExport.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Elements.Roof;
using Cad.CyMath;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.Ifc2x3.TopologyResource;
using Xbim.IO;
using Xbim.Ifc2x3.Kernel;
using Xbim.XbimExtensions;

namespace Cad.PlugIns.IfcExport.Elements
{
    /// <summary>
    /// Holds only static helpers and no state of its own; the only state shared between calls is
    /// the points dictionary passed in by the caller.
    /// </summary>
    public class Roof
    {
        public static void BuildRoofs(XbimModel model, IfcBuildingStorey ifcBuildingStorey, BaseObjectCollList aecRoofElements, IfcExportData exportData, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // An empty list returns before any dialog is created or shown.
            if (aecRoofElements.Count <= 0)
                return;
            // The maximum counts every object in the list, but only AECRoofElement items advance
            // the bar, so other object types leave it short of full.
            var progress = new CyProgressDialog
            {
                OverallMaximum = aecRoofElements.Count,
                OverallText = Strings.strRoof,
                OverallValue = 0,
                ShowBothBars = false
            };

            progress.Show();

            foreach (var roofElement in aecRoofElements.OfType<AECRoofElement>())
            {
                // The dialog is passed down so RoofElement can drive its sub bar once per vertex;
                // the overall bar advances before the null check, so a roof that fails still
                // counts as done.
                var ifcRoof = RoofElement(model, roofElement, progress, exportData.Points);
                progress.OverallText = roofElement.ItemDescription;
                progress.UpdateOverallProgress(true);
                if (ifcRoof == null)
                    continue;

                // RoofElement has already committed the roof, so linking it to the layer and
                // storey needs a transaction of its own, and it happens only for roofs that passed
                // validation.
                using (var txn = model.BeginTransaction("Add RoofConstruction"))
                {
                    presentationLayerAssignment.AssignedItems.Add(ifcRoof.GetFirstShapeRepresentation());
                    ifcBuildingStorey.AddElement(ifcRoof);
                    txn.Commit();
                }
                
                // Windows are exported only when the BaseRoofWindow type is selected, and even
                // when their parent roof exported successfully; a null opening element and a null
                // progress bar are passed, so window export updates no bar.
                if (exportData.TypeSelection.Contains(typeof(BaseRoofWindow)))
                {
                    foreach (var roofWindow in roofElement.Children.OfType<BaseRoofWindow>())
                    {
                        CreateRoofWindow(model, roofWindow, null, exportData.Points, null,
                            presentationLayerAssignment, ifcBuildingStorey);
                    }
                }
            }

            progress.Close();
            progress = null;
        }
        
        /// <summary>
        /// Returns the committed IfcRoof, or null when the mesh has no vertices or validation
        /// reports errors.
        /// </summary>
        private static IfcRoof RoofElement(XbimModel model, AECRoofElement element, CyProgressDialog progressBar, Dictionary<Vector3, IfcCartesianPoint> points)
        {
            // The mesh is built from a clone of the element's visualization node, and its faces
            // supply all geometry.
            var node = element.GetVisualizationObject().Clone(false, false);
            var mesh = new BMeshObject(CyCore.Application.ActiveDocument, node, String.Empty);
            var polys = mesh.FacesPolys;
            var newPoints = new List<Vector3>();
            using (var txn = model.BeginTransaction("Create RoofConstruction"))
            {
                var ifcRoof = model.Instances.New<IfcRoof>();
                ifcRoof.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcRoof.OwnerHistory.OwningApplication = model.DefaultOwningApplication;
                ifcRoof.Name = element.ItemDescription;
                var brep = model.Instances.New<IfcFacetedBrep>();
                var shell = model.Instances.New<IfcClosedShell>();

                brep.Outer = shell;

                // Total vertex count over every contour of every face; for example two faces with
                // one four-point contour each give 8, which serves as both the emptiness test and
                // the sub-bar maximum.
                var pointCount = polys.Cast<Poly3Ex>().Sum(a => a.Contours.Cast<Poly3>().Sum(b => b.Points.Cast<Vector3>().Count()));

                // Leaving the using block here skips Commit, and no points have been added to the
                // shared dictionary yet, so nothing needs removing.
                if (pointCount == 0)
                    return null;

                if (progressBar != null) progressBar.SubMaximum = pointCount;
                // Each contour of each face becomes its own IfcFace with a single outer bound; no
                // contour is written as an inner bound.
                foreach (Poly3Ex poly in polys)
                {
                    foreach (Poly3 contour in poly.Contours)
                    {
                        var face = model.Instances.New<IfcFace>();
                        var polyLoop = model.Instances.New<IfcPolyLoop>();
                        // Coordinates are rounded before lookup so near-equal vertices from
                        // neighbouring faces, or from earlier elements, map to one key and one
                        // IfcCartesianPoint.
                        foreach (var point in contour.Points.GetRoundedVector3List())
                        {
                            // A new point is recorded both in the shared dictionary and in
                            // newPoints, so a failed validation can take it out again.
                            if (!points.TryGetValue(point, out IfcCartesianPoint cartesianPoint))
                            {
                                cartesianPoint = model.Instances.New<IfcCartesianPoint>();
                                cartesianPoint.X = point.x;
                                cartesianPoint.Y = point.y;
                                cartesianPoint.Z = point.z;
                                polyLoop.Polygon.Add(cartesianPoint);
                                points.Add(point, cartesianPoint);
                                newPoints.Add(point);
                            }
                            else
                                polyLoop.Polygon.Add(points[point]);

                            // One step per vertex, matching the pointCount maximum set above.
                            if (progressBar != null) progressBar.UpdateProgress();
                        }
                        var faceOuterBound = model.Instances.New<IfcFaceOuterBound>();
                        faceOuterBound.Bound = polyLoop;
                        face.Bounds.Add(faceOuterBound);
                        shell.CfsFaces.Add(face);
                    }
                }
                if (progressBar != null)
                    progressBar.ShowBothBars = false;

                // The solid is registered as the Body representation of type Brep in the project's
                // model context.
                var shapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
                shapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();
                shapeRepresentation.RepresentationType = "Brep";
                shapeRepresentation.RepresentationIdentifier = "Body";
                shapeRepresentation.Items.Add(brep);

                var productDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
                productDefinitionShape.Representations.Add(shapeRepresentation);
                ifcRoof.Representation = productDefinitionShape;
                var locationPlacement = model.Instances.New<IfcLocalPlacement>();
                var placement = model.Instances.New<IfcAxis2Placement3D>();

                var cartesianCenterPoint = model.Instances.New<IfcCartesianPoint>();
                // The roof's placement origin is the rounded centre of its bounding sphere.
                var center = element.GetBounds().SphereCenter.GetRoundedVector3();

                // An exactly zero centre falls back to the centre of the top roof polygons'
                // bounding box lifted by the level height; a box centre of (2, 3, 0) at level Z 3
                // gives (2, 3, 3).
                if (center != Vector3.zeroVector)
                {
                    cartesianCenterPoint.SetXYZ(center.x, center.y, center.z);
                }
                else
                {
                    var levelZ = element.GetLevelZ();
                    var boxCenter = element.GetRoofPolygons(RoofLayerType.Top, true).GetBBox().GetCenter().GetRoundedVector3();
                    cartesianCenterPoint.SetXYZ(boxCenter.x, boxCenter.y, boxCenter.z + levelZ);
                }
                
                placement.Location = cartesianCenterPoint;
                // The placement axes come from the element's transformation matrix: its X axis
                // becomes RefDirection and its Z axis becomes Axis.
                var xAxis = element.Transformation.Matrix.XAxis;
                var zAxis = element.Transformation.Matrix.ZAxis;

                placement.RefDirection = model.Instances.New<IfcDirection>();
                placement.RefDirection.SetXYZ(xAxis.x, xAxis.y, xAxis.z);

                placement.Axis = model.Instances.New<IfcDirection>();
                placement.Axis.SetXYZ(zAxis.x, zAxis.y, zAxis.z);

                locationPlacement.RelativePlacement = placement;
                ifcRoof.ObjectPlacement = locationPlacement;
                // Only entities modified in this transaction are checked, with
                // inverse-relationship checks and errors written to the console; the roof is
                // committed only when the error count is zero.
                if (model.Validate(txn.Modified(), Console.Out, ValidationFlags.Inverses) == 0)
                {
                    txn.Commit();
                    return ifcRoof;
                }
            }
            // The rolled-back points leave the shared dictionary with their transaction.
            newPoints.ForEach(point => points.Remove(point));
            return null;
        }
        
        /// <summary>
        /// Builds an IfcWindow from the opening's visualization mesh in the same way as the roof,
        /// using the shared points dictionary, and returns it, or null when validation reports
        /// errors.
        /// </summary>
        public static IfcWindow CreateRoofWindow(XbimModel model, BaseOpening baseWindow, IfcOpeningElement openingElement, Dictionary<Vector3, IfcCartesianPoint> points, CyProgressDialog progressBar, IfcPresentationLayerAssignment presentationLayerAssignment, IfcBuildingStorey ifcBuildingStorey)
        {
            var newPoints = new List<Vector3>();
            using (var txn = model.BeginTransaction("Create Window"))
            {
                var ifcWindow = model.Instances.New<IfcWindow>();

                ifcWindow.Name = baseWindow.ItemDescription;
                ifcWindow.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcWindow.OwnerHistory.OwningApplication = model.DefaultOwningApplication;
                
                // Overall height and width are copied straight from the opening's dimensions.
                ifcWindow.OverallHeight = baseWindow.Height;
                ifcWindow.OverallWidth = baseWindow.Width;

                var node = baseWindow.GetVisualizationObject().Clone(false, false);

                var mesh = new BMeshObject(CyCore.Application.ActiveDocument, node, String.Empty);

                var polys = mesh.FacesPolys;

                var brep = model.Instances.New<IfcFacetedBrep>();

                var shell = model.Instances.New<IfcClosedShell>();

                brep.Outer = shell;

                // The braced block below is not the body of this if and always runs; unlike the
                // roof, there is no zero-vertex check, so an empty mesh goes on to validation.
                if (progressBar != null) progressBar.SubMaximum = polys.Cast<Poly3Ex>().Sum(a => a.Contours.Cast<Poly3>().Sum(b => b.Points.Cast<Vector3>().Count()));
                {
                    foreach (Poly3Ex poly in polys)
                    {
                        foreach (Poly3 contour in poly.Contours)
                        {
                            var face = model.Instances.New<IfcFace>();
                            var polyLoop = model.Instances.New<IfcPolyLoop>();
                            // The same rounding and point sharing as in RoofElement apply, so
                            // window vertices that coincide with roof vertices reuse the roof's
                            // points.
                            foreach (var point in contour.Points.GetRoundedVector3List())
                            {
                                if (!points.TryGetValue(point, out IfcCartesianPoint cartesianPoint))
                                {
                                    cartesianPoint = model.Instances.New<IfcCartesianPoint>();
                                    cartesianPoint.X = point.x;
                                    cartesianPoint.Y = point.y;
                                    cartesianPoint.Z = point.z;
                                    polyLoop.Polygon.Add(cartesianPoint);
                                    points.Add(point, cartesianPoint);
                                    newPoints.Add(point);
                                }
                                else
                                    polyLoop.Polygon.Add(points[point]);

                                if (progressBar != null) progressBar.UpdateProgress();
                            }
                            var faceOuterBound = model.Instances.New<IfcFaceOuterBound>();
                            faceOuterBound.Bound = polyLoop;
                            face.Bounds.Add(faceOuterBound);
                            shell.CfsFaces.Add(face);
                        }
                    }
                }

                if (progressBar != null) progressBar.ShowBothBars = false;

                var shapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
                shapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();
                shapeRepresentation.RepresentationType = "Brep";
                shapeRepresentation.RepresentationIdentifier = "Body";
                shapeRepresentation.Items.Add(brep);

                var productDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
                productDefinitionShape.Representations.Add(shapeRepresentation);
                ifcWindow.Representation = productDefinitionShape;

                var locationPlacement = model.Instances.New<IfcLocalPlacement>();
                var placement = model.Instances.New<IfcAxis2Placement3D>();

                var cartesianCenterPoint = model.Instances.New<IfcCartesianPoint>();
                // Unlike the roof, the window is placed at the origin with X as reference
                // direction and Z as axis, and no PlacementRelTo is set.
                cartesianCenterPoint.SetXYZ(0, 0, 0);
                
                placement.Location = cartesianCenterPoint;
                placement.RefDirection = model.Instances.New<IfcDirection>();
                placement.RefDirection.SetXYZ(1, 0, 0);
                placement.Axis = model.Instances.New<IfcDirection>();
                placement.Axis.SetXYZ(0, 0, 1);
                locationPlacement.RelativePlacement = placement;
                ifcWindow.ObjectPlacement = locationPlacement;

                // On success the window is put in the storey through a new containment
                // relationship and added to the layer inside this same transaction, so the caller
                // needs no second transaction for it.
                if (model.Validate(txn.Modified(), Console.Out, ValidationFlags.Inverses) == 0)
                {
                    var spatialStructure = model.Instances.New<IfcRelContainedInSpatialStructure>();
                    spatialStructure.RelatingStructure = ifcBuildingStorey;

                    spatialStructure.RelatedElements.Add(ifcWindow);
                    presentationLayerAssignment.AssignedItems.Add(ifcWindow.GetFirstShapeRepresentation());
                    txn.Commit();
                    return ifcWindow;
                }
            }
            // A failed validation leaves the transaction uncommitted, so the points this call
            // added are removed from the shared dictionary before null is returned.
            newPoints.ForEach(point => points.Remove(point));
            return null;
        }
    }
}
