/*
 * Exports every window and window-construction child of a wall as an IFC window. BuildWindows
 * handles each child in turn: it updates the optional progress dialog, lets pending UI messages
 * run, and gets a wall opening from the opening builder. CreateWindow then builds the window's
 * faceted boundary geometry from the child's visualization mesh inside a single transaction. The
 * points dictionary is shared across calls, so a vertex that matches an existing key reuses that
 * IfcCartesianPoint. When validation passes, the window fills the opening, is contained in the
 * storey and has its shape representation put on the layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.SharedBldgElements;
using Cad.CyAEC.Elements;
using Xbim.IO;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Cad.CyMath;
using Cad.CyMath.Collections;
using Xbim.Ifc2x3.Extensions;
using Cad.CyCore.Graphics3D;
using Cad.CyMath.Geo3D;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.TopologyResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.XbimExtensions;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Cad.CyGUI;
using System.Windows.Forms;
using Cad.PlugIns.IfcExport.Helper;
using Cad.CyCore;

namespace Cad.PlugIns.IfcExport.Elements
{
    /// <summary>
    /// Holds no state of its own; the only state shared between windows arrives through the
    /// caller's points dictionary.
    /// </summary>
    public class Window
    {
        /// <summary>
        /// All plain windows are exported first, then all window constructions. The IfcWindow or
        /// null returned by CreateWindow is not used here.
        /// </summary>
        public static void BuildWindows(XbimModel model, BaseWall baseWall, IfcBuildingStorey ifcBuildingStorey, IfcWallStandardCase ifcWallStandardCase, Dictionary<Vector3, IfcCartesianPoint> points, CyProgressDialog progressBar, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // Iterates over a list copy of the matching children, not over the live Children
            // collection.
            foreach (BaseWindow window in baseWall.Children.OfType<BaseWindow>().ToList())
            {
                if (progressBar != null)
                {
                    progressBar.SubText = window.ItemDescription;
                    // Resets the sub bar for each child; CreateWindow sets SubMaximum once the
                    // vertex count is known.
                    progressBar.SubValue = 0;
                    progressBar.ShowBothBars = true;
                }
                // Lets queued UI messages, such as repainting the dialog, run before the geometry
                // work for this child begins.
                System.Windows.Forms.Application.DoEvents();
                // The opening is created first because CreateWindow needs it to build the
                // IfcRelFillsElement link.
                IfcOpeningElement opening = Buildings.OpeningBuilder.BuildWallOpening(model, window, baseWall, ifcBuildingStorey, ifcWallStandardCase);
                CreateWindow(model, window, opening, points, progressBar, presentationLayerAssignment, ifcBuildingStorey);
            }
            foreach (BaseWindowConstruction windowConstruction in baseWall.Children.OfType<BaseWindowConstruction>().ToList())
            {
                if (progressBar != null)
                {
                    progressBar.SubText = windowConstruction.ItemDescription;
                    progressBar.SubValue = 0;
                    progressBar.ShowBothBars = true;
                }
                System.Windows.Forms.Application.DoEvents();
                IfcOpeningElement opening = Buildings.OpeningBuilder.BuildWallOpening(model, windowConstruction, baseWall, ifcBuildingStorey, ifcWallStandardCase);
                CreateWindow(model, windowConstruction, opening, points, progressBar, presentationLayerAssignment, ifcBuildingStorey);
            }
        }

        /// <summary>
        /// Returns the new window, or null if validation of the transaction's modified instances
        /// reports any error.
        /// </summary>
        private static IfcWindow CreateWindow(XbimModel model, BaseOpening baseOpening, IfcOpeningElement opening, Dictionary<Vector3, IfcCartesianPoint> points, CyProgressDialog progressBar, IfcPresentationLayerAssignment presentationLayerAssignment, IfcBuildingStorey ifcBuildingStorey)
        {
            // Records only the keys this call adds to the shared dictionary, so the failure path
            // removes them without touching points created for earlier windows or walls.
            List<Vector3> newPoints = new List<Vector3>();
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Window"))
            {

                IfcWindow ifcWindow = model.Instances.New<IfcWindow>();
                ifcWindow.Name = baseOpening.ItemDescription;
                ifcWindow.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcWindow.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                //Window size: specify dimensions
                ifcWindow.OverallHeight = baseOpening.Height;
                ifcWindow.OverallWidth = baseOpening.Width;

                //Window shape: for each face, a face is defined with a vertex on each point
                Cad.CyVisu.Public.ISceneNode clonedNode = baseOpening.GetVisualizationObject().Clone(false, false);
                // Each face polygon from the mesh carries one or more contours.
                Poly3ExList faces = new BMeshObject(Cad.CyCore.Application.ActiveDocument, clonedNode, string.Empty).FacesPolys;
                IfcFacetedBrep ifcFacetedBrep = model.Instances.New<IfcFacetedBrep>();
                IfcClosedShell ifcClosedShell = model.Instances.New<IfcClosedShell>();
                ifcFacetedBrep.Outer = ifcClosedShell;

                if (progressBar != null)
                    progressBar.SubMaximum = faces.Cast<Poly3Ex>().Sum(a => a.Contours.Cast<Poly3>().Sum(b => b.Points.Cast<Vector3>().Count()));
                foreach (Poly3Ex poly3Ex in faces)
                    foreach (Poly3 poly3 in poly3Ex.Contours)
                    {
                        // Every contour, the first or any later one, becomes its own IfcFace with
                        // a single outer bound.
                        IfcFace ifcFace = model.Instances.New<IfcFace>();
                        IfcPolyLoop ifcPolyLoop = model.Instances.New<IfcPolyLoop>();
                        // Rounding before the lookup lets coordinates that agree after rounding,
                        // from neighbouring faces or other elements, map to one dictionary key and
                        // share one point.
                        foreach (Vector3 point in Rounder.GetRoundedVector3List(poly3.Points))
                        {
                            IfcCartesianPoint ifcCartesianPoint;
                            // On a miss, the new point is created, added to the loop, registered
                            // in the dictionary and recorded in newPoints. On a hit, the stored
                            // instance is added to the loop instead.
                            if (!points.TryGetValue(point, out ifcCartesianPoint))
                            {
                                ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
                                ifcCartesianPoint.X = point.x;
                                ifcCartesianPoint.Y = point.y;
                                ifcCartesianPoint.Z = point.z;
                                ifcPolyLoop.Polygon.Add(ifcCartesianPoint);
                                points.Add(point, ifcCartesianPoint);
                                newPoints.Add(point);
                            }
                            else
                                ifcPolyLoop.Polygon.Add(points[point]);
                            if (progressBar != null)
                                progressBar.UpdateProgress();
                        }
                        IfcFaceOuterBound ifcFaceOuterBound = model.Instances.New<IfcFaceOuterBound>();
                        ifcFaceOuterBound.Bound = ifcPolyLoop;
                        ifcFace.Bounds.Add(ifcFaceOuterBound);
                        ifcClosedShell.CfsFaces.Add(ifcFace);
                    }
                // Hides the second bar once this window's geometry is finished.
                if (progressBar != null)
                    progressBar.ShowBothBars = false;
                // Wraps the brep as the "Body" representation in the project's model context.
                IfcShapeRepresentation ifcShapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
                ifcShapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();
                ifcShapeRepresentation.RepresentationType = "Brep";
                ifcShapeRepresentation.RepresentationIdentifier = "Body";
                ifcShapeRepresentation.Items.Add(ifcFacetedBrep);
                IfcProductDefinitionShape ifcDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
                ifcDefinitionShape.Representations.Add(ifcShapeRepresentation);
                ifcWindow.Representation = ifcDefinitionShape;

                //Create the IfcLocalPlacement and insert it here			
                IfcLocalPlacement ifcLocalPlacement = model.Instances.New<IfcLocalPlacement>();
                // Identity placement: origin at zero, X as the reference direction and Z as the
                // axis, so the brep coordinates are used unchanged. No PlacementRelTo is set here.
                IfcAxis2Placement3D ifcAxis2Placement3D = model.Instances.New<IfcAxis2Placement3D>();
                IfcCartesianPoint ifcPlacementPoint = model.Instances.New<IfcCartesianPoint>();
                ifcPlacementPoint.SetXYZ(0, 0, 0);
                ifcAxis2Placement3D.Location = ifcPlacementPoint;
                ifcAxis2Placement3D.RefDirection = model.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.RefDirection.SetXYZ(1, 0, 0);
                ifcAxis2Placement3D.Axis = model.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.Axis.SetXYZ(0, 0, 1);
                ifcLocalPlacement.RelativePlacement = ifcAxis2Placement3D;
                ifcWindow.ObjectPlacement = ifcLocalPlacement;

                // Validate and then write on success
                if (model.Validate(txn.Modified(), Console.Out, ValidationFlags.Inverses) == 0)
                {
                    // These relationships are created after the validation call, so they are not
                    // among the instances it checked. They are committed together with the window.
                    IfcRelFillsElement ifcRelFillsElement = model.Instances.New<IfcRelFillsElement>();
                    ifcRelFillsElement.RelatingOpeningElement = opening;
                    ifcRelFillsElement.RelatedBuildingElement = ifcWindow;

                    IfcRelContainedInSpatialStructure ifcRelContainedInSpatialStructure = model.Instances.New<IfcRelContainedInSpatialStructure>();
                    ifcRelContainedInSpatialStructure.RelatingStructure = ifcBuildingStorey;
                    ifcRelContainedInSpatialStructure.RelatedElements.Add(ifcWindow);

                    // The only representation added above is the Body brep, so this puts that
                    // representation on the caller's layer.
                    presentationLayerAssignment.AssignedItems.Add(ifcWindow.GetFirstShapeRepresentation());

                    // Commits before returning; leaving the using block then disposes the
                    // transaction that is already committed.
                    txn.Commit();
                    return ifcWindow;
                }
            }
            // Reached only when validation reports errors; the transaction is then disposed
            // without Commit, so the window, its geometry, its placement and its new points in
            // the shared dictionary are not kept.
            newPoints.ForEach(point => points.Remove(point));
            // Null tells the caller that validation failed and nothing from this window was
            // committed.
            return null;
        }
    }
}
