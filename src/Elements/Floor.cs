/*
 * Exports room floors as IFC slabs. Each BRoom becomes an IfcSlab whose body is the room contour
 * extruded upward by the floor thickness and placed at the storey height. Openings, and roof
 * surfaces that reach down to the floor top, are then cut away one at a time as polygonal bounded
 * half-spaces. Each cut wraps the previous result in a new IfcBooleanClippingResult, so the body
 * representation ends up holding a single item: either the bare extrusion or the latest clipping.
 * Each slab is built in its own transaction and is committed, contained in the storey and put on
 * the presentation layer only when validation reports no errors.
 */
using Cad.CyAEC.Collections;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Elements.Roof;
using Cad.CyAEC.Model;
using Cad.CyCore.Collections;
using Cad.CyGUI;
using Cad.CyMath;
using Cad.CyMath.Collections;
using Cad.CyMath.Geo2D;
using Cad.CyMath.Geo3D;
using System;
using System.Collections.Generic;
using System.Linq;
using Cad.PlugIns.IfcExport.Helper;
using FenviVan.BatiAEC.Elements.Roof;
using System.Windows.Forms;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.IO;
using Xbim.XbimExtensions;
using Cad.CyCore;
using ClipperLib;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.PresentationOrganizationResource;

namespace Cad.PlugIns.IfcExport.Elements
{
    /// <summary> Fußboden </summary>
    public class Floor
    {
        /// <summary> Exportieren Fußböden</summary>
        public static void BuildFloors(XbimModel model, BaseObjectCollList rooms, IfcBuildingStorey ifcBuildingStorey, double level, BaseObjectCollList roofs, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // With an empty collection no progress dialog is shown and nothing is exported.
            if (rooms.Count > 0)
            {
                CyProgressDialog dlg = new CyProgressDialog();
                // The maximum counts every object in the list, but only BRoom entries advance the
                // bar, so other object types leave it short of the maximum.
                dlg.OverallMaximum = rooms.Count;
                dlg.OverallText = Resources.Strings.strFloors;
                dlg.OverallValue = 0;
                dlg.ShowBothBars = false;
                dlg.Show();

                IEnumerable<BRoom> allowed_rooms = rooms.OfType<BRoom>();
                foreach (BRoom room in allowed_rooms)
                {
                    // The returned slab, or null when validation failed, is ignored, so one
                    // failing room does not stop the remaining rooms.
                    BuildFloor(model, room, ifcBuildingStorey, level, roofs, presentationLayerAssignment);
                    // The text is set after the floor is built, so the dialog names the room that
                    // has just been finished.
                    dlg.OverallText = room.ItemDescription;
                    dlg.UpdateOverallProgress();
                }
                dlg.Close();
                dlg = null;
            }
        }


        /// <summary>
        /// Builds one slab inside its own transaction and returns it, or returns null when
        /// validation reports errors, in which case the transaction is never committed.
        /// </summary>
        private static IfcSlab BuildFloor(XbimModel model, BRoom room, IfcBuildingStorey level, double levelHeight, BaseObjectCollList roofs, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            using (var txn = model.BeginTransaction("Create Room"))
            {

                var floor = model.Instances.New<IfcSlab>();
                floor.OwnerHistory.OwningUser = model.DefaultOwningUser;
                floor.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                floor.PredefinedType = IfcSlabTypeEnum.FLOOR;
                var facetationRep = model.Instances.New<IfcShapeRepresentation>();

                facetationRep.RepresentationIdentifier = "Body";
                facetationRep.ContextOfItems = model.IfcProject.ModelContext();

                var arbitraryClosedProfileDef = model.Instances.New<IfcArbitraryClosedProfileDef>();
                arbitraryClosedProfileDef.ProfileType = IfcProfileTypeEnum.AREA;
                // The contour is closed by repeating its first point, as the profile's outer curve
                // needs.
                arbitraryClosedProfileDef.OuterCurve = getContour(model,room);


                // create an extruded area from the room contour
                var extrudedArea = model.Instances.New<IfcExtrudedAreaSolid>();
                // The solid starts at local z = 0 and rises by the floor thickness, so once it is
                // placed at levelHeight it spans, for example, 3.0 to 3.25 for level 3.0 and
                // thickness 0.25. This is the same top that AddRoofSplit compares against.
                extrudedArea.Depth = room.Floor.Thickness;
                extrudedArea.SweptArea = arbitraryClosedProfileDef;
                extrudedArea.ExtrudedDirection = model.Instances.New<IfcDirection>();
                extrudedArea.ExtrudedDirection.SetXYZ(0, 0, 1);

                var zeroPnt = model.Instances.New<IfcCartesianPoint>();
                zeroPnt.SetXYZ(0, 0, 0);
                extrudedArea.Position = model.Instances.New<IfcAxis2Placement3D>();
                extrudedArea.Position.Location = zeroPnt;

                // Openings are cut first and roof splits second. Both build on whatever item the
                // representation currently holds, so each cut applies to the result of all earlier
                // cuts.
                AddOpenings(model, room.Floor.Openings, facetationRep, extrudedArea);
                AddRoofSplit(model, room, levelHeight, roofs, facetationRep, extrudedArea);

                // The representation is empty only when no cut was made; otherwise its single
                // clipping item already contains extrudedArea as its innermost operand.
                if (!facetationRep.Items.Any())
                {
                    facetationRep.RepresentationType = "SweptSolid";
                    facetationRep.Items.Add(extrudedArea);
                }
                // Set placements
                var localPlacementPoint = model.Instances.New<IfcCartesianPoint>();
                
                // Only the height is offset. X/Y stay in plan coordinates, which is why the
                // opening and roof polygons can use plan X/Y directly while roof plane heights are
                // made relative to levelHeight.
                localPlacementPoint.SetXYZ(0, 0, levelHeight);
                var localPlacement = model.Instances.New<IfcLocalPlacement>();

                var ax3d = model.Instances.New<IfcAxis2Placement3D>();
                ax3d.Location = localPlacementPoint;
                ax3d.RefDirection = model.Instances.New<IfcDirection>(); ax3d.RefDirection.SetXYZ(1.0, 0.0, 0.0);
                ax3d.Axis = model.Instances.New<IfcDirection>(); ax3d.Axis.SetXYZ(0.0, 0.0, 1.0);
                localPlacement.RelativePlacement = ax3d;
                
                floor.ObjectPlacement = localPlacement;

                // Create a Product Definition and add the model geometry to the floor
                var productDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
                productDefinitionShape.Representations.Add(facetationRep);
                floor.Representation = productDefinitionShape;

                // Assign it to a Level
                var spatialStructure = model.Instances.New<IfcRelContainedInSpatialStructure>();

                spatialStructure.RelatingStructure = level;
                spatialStructure.RelatedElements.Add(floor);

                // Validates only the entities modified in this transaction and writes any messages
                // to the console; a result of zero means no errors were found.
                if (model.Validate(txn.Modified(), Console.Out) == 0)
                {
                    // The first shape representation is the Body representation built above, and
                    // it is the one put on the layer.
                    var layeredItem = floor.GetFirstShapeRepresentation();
                    presentationLayerAssignment.AssignedItems.Add(layeredItem);

                    txn.Commit();
                    return floor;
                }
            }
            return null;
        }

        /// <summary>
        /// Each opening becomes a polygonal half-space subtracted from the current solid. The
        /// polyline is closed by repeating its first point.
        /// </summary>
        private static void AddOpenings(XbimModel model, BaseOpeningList openings, IfcShapeRepresentation facetationRep, IfcExtrudedAreaSolid extrudedArea)
        {
            if (openings.Count > 0)
            {
                foreach (BaseOpening opening in openings)
                {
                    // The contour comes in the opening's own coordinates and is moved into plan
                    // coordinates by the opening's transformation matrix.
                    Poly2 openingPoly2 = opening.GetOpeningPoly2(BaseOpening.OpeningContourType.CONTOUR);
                    openingPoly2.Transform(opening.Transformation.Matrix);
                    // The reversed point order gives the boundary its winding. Closed is cleared
                    // so the closing point is added only once, after the loop below.
                    openingPoly2.Revert();
                    openingPoly2.Closed = false;
                    // build opening contour polyline
                    var polyline = model.Instances.New<IfcPolyline>();
                    foreach (Vector2 p in openingPoly2.Points)
                    {
                        var point = model.Instances.New<IfcCartesianPoint>();
                        point.X = p.x;
                        point.Y = p.y;
                        polyline.Points.Add(point);
                    }
                    // Repeats the first point so the boundary polyline is explicitly closed.
                    var closingPoint = model.Instances.New<IfcCartesianPoint>();
                    closingPoint.SetXY(openingPoly2.Points[0].x, openingPoly2.Points[0].y);
                    polyline.Points.Add(closingPoint);

                    // The half-space sits at the slab origin with a plane that has no Axis set, so
                    // the plane is the default XY plane at z = 0 with a +Z normal.
                    var halfSpace = model.Instances.New<IfcPolygonalBoundedHalfSpace>();
                    halfSpace.PolygonalBoundary = polyline;
                    halfSpace.Position = model.Instances.New<IfcAxis2Placement3D>();
                    halfSpace.Position.Location = model.Instances.New<IfcCartesianPoint>();
                    halfSpace.Position.Location.SetXYZ(0, 0, 0);

                    var elementarySurface = model.Instances.New<IfcPlane>();
                    elementarySurface.Position = model.Instances.New<IfcAxis2Placement3D>();
                    elementarySurface.Position.Location = model.Instances.New<IfcCartesianPoint>();
                    elementarySurface.Position.Location.SetXYZ(0, 0, 0);
                    halfSpace.BaseSurface = elementarySurface;
                    // With AgreementFlag false the plane normal points into the half-space, so the
                    // region covers everything above z = 0 inside the polygon. Subtracting it
                    // removes the full slab thickness there.
                    halfSpace.AgreementFlag = false;

                    var clippingResult = model.Instances.New<IfcBooleanClippingResult>();
                    clippingResult.Operator = IfcBooleanOperator.DIFFERENCE;
                    // Chaining rule: the first cut uses the bare extrusion, and every later cut
                    // uses the single item left by the previous cut as its first operand.
                    if (facetationRep.Items.Any())
                        if (facetationRep.Items.First is IfcExtrudedAreaSolid)
                            clippingResult.FirstOperand = facetationRep.Items.First as IfcExtrudedAreaSolid;
                        else
                            clippingResult.FirstOperand = facetationRep.Items.First as IfcBooleanClippingResult;
                    else
                        clippingResult.FirstOperand = extrudedArea;
                    
                    // Clearing before adding keeps exactly one item in the representation; earlier
                    // results survive only as nested operands.
                    facetationRep.Items.Clear();
                    clippingResult.SecondOperand = halfSpace;
                    facetationRep.RepresentationType = "Clipping";
                    facetationRep.Items.Add(clippingResult);
                }
            }
        }

        /// <summary>
        /// For every product surface of every roof, the room outline is intersected with the
        /// surface's plan projection. Each overlap region where the roof plane drops to the floor
        /// top or below is then cut away with a half-space bounded by that region and by the roof
        /// plane. Non-roof objects in the list are skipped.
        /// </summary>
        private static void AddRoofSplit(XbimModel model, BRoom room,double levelHeight, BaseObjectCollList roofs, IfcShapeRepresentation facetationRep, IfcExtrudedAreaSolid extrudedArea)
        {
            if (roofs.Count > 0)
            {
                foreach (IBaseObject bo in roofs)
                {
                    BaseRoofShape roof = bo as BaseRoofShape;
                    if (roof != null)
                    {
                        foreach (Poly3 p3 in roof.GetSurfaces(RoofStyleBaseProperties.RoofSurfaceFlags.PRODUCTSURFACE))
                        {
                            // Roof points and room points are both rounded before the
                            // intersection, so both polygons are rounded the same way.
                            Vector3List p3_points = Rounder.GetRoundedVector3List(p3.Points);
                            // Schnittflächen von Raumkontur und Dachfläche, jede für sich
                            foreach (Poly2 p2 in PolygonIntersection(Rounder.GetRoundedVector2List(room.Contour.Points), p3_points))
                            {
                                p2.Closed = true;
                                p2.Winding = Cad.CyMath.Util.WindingRule.LEFT_HAND_SCREEN_CS;
                                Plane roofSurfacePlane = p3.GetPolygonPlane();
                                // maxFloorZ is an absolute height, for example 3.0 + 0.25 = 3.25,
                                // while the roof plane heights are also evaluated in absolute
                                // terms.
                                double maxFloorZ = levelHeight + room.Floor.Thickness;
                                // Dachfläche liegt unterhalb der Fußbodenoberkante
                                if (p2.Points.Cast<Vector2>().Select(a => roofSurfacePlane.GetPointInPlane(a)).Any(a => a.z <= maxFloorZ))
                                {
                                    var polyline = model.Instances.New<IfcPolyline>();
                                    foreach (Vector2 p in p2.Points)
                                    {
                                        var point = model.Instances.New<IfcCartesianPoint>();
                                        point.X = p.x;
                                        point.Y = p.y;
                                        polyline.Points.Add(point);
                                    }

                                    var halfSpace = model.Instances.New<IfcPolygonalBoundedHalfSpace>();
                                    halfSpace.PolygonalBoundary = polyline;
                                    halfSpace.Position = model.Instances.New<IfcAxis2Placement3D>();
                                    halfSpace.Position.Location = model.Instances.New<IfcCartesianPoint>();
                                    halfSpace.Position.Location.SetXYZ(0, 0, 0);

                                    var elementarySurface = model.Instances.New<IfcPlane>();
                                    elementarySurface.Position = model.Instances.New<IfcAxis2Placement3D>();

                                    // Inverting the plane's inverse matrix gives the plane's own
                                    // frame. Its Z axis becomes the plane normal and its X axis
                                    // becomes the reference direction of the IFC plane.
                                    Matrix4 planeMatrix = roofSurfacePlane.CreateInverseMatrix().Inverse();

                                    elementarySurface.Position.Axis = model.Instances.New<IfcDirection>();
                                    elementarySurface.Position.Axis.SetXYZ(planeMatrix.ZAxis.x, planeMatrix.ZAxis.y, planeMatrix.ZAxis.z);

                                    elementarySurface.Position.RefDirection = model.Instances.New<IfcDirection>();
                                    elementarySurface.Position.RefDirection.SetXYZ(planeMatrix.XAxis.x, planeMatrix.XAxis.y, planeMatrix.XAxis.z);

                                    elementarySurface.Position.Location = model.Instances.New<IfcCartesianPoint>();
                                    Vector3 roofPoint = roofSurfacePlane.GetPointInPlane(p2.Points[0]);
                                    // The plane passes through the roof point above the region's
                                    // first corner. Its height is made relative to the slab
                                    // placement, for example a roof height of 3.1 at level 3.0
                                    // gives 0.1.
                                    elementarySurface.Position.Location.SetXYZ(p2.Points[0].x, p2.Points[0].y, (roofPoint.z - levelHeight));

                                    halfSpace.BaseSurface = elementarySurface;
                                    // As with openings, the half-space lies on the side the plane
                                    // normal points to, so which side is removed follows the
                                    // direction of the roof plane's Z axis.
                                    halfSpace.AgreementFlag = false;

                                    var clippingResult = model.Instances.New<IfcBooleanClippingResult>();
                                    clippingResult.Operator = IfcBooleanOperator.DIFFERENCE;
                                    // Uses the same chaining as AddOpenings, so roof cuts stack on
                                    // top of any opening cuts already made.
                                    if (facetationRep.Items.Any())
                                        if (facetationRep.Items.First is IfcExtrudedAreaSolid)
                                            clippingResult.FirstOperand = facetationRep.Items.First as IfcExtrudedAreaSolid;
                                        else
                                            clippingResult.FirstOperand = facetationRep.Items.First as IfcBooleanClippingResult;
                                    else
                                        clippingResult.FirstOperand = extrudedArea;
                                    facetationRep.Items.Clear();
                                    clippingResult.SecondOperand = halfSpace;
                                    facetationRep.RepresentationType = "Clipping";
                                    facetationRep.Items.Add(clippingResult);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static IfcPolyline getContour(XbimModel model,BRoom room)
        {
            IfcPolyline contourPoly = model.Instances.New<IfcPolyline>();
            // Works on a clone of the room's contour points, rounded the same way as the points
            // used for the roof intersection.
            Vector2List room_points_rounded = Rounder.GetRoundedVector2List(room.Contour.Points.Clone() as Vector2List);
            // Colinear points are dropped so the exported outline carries only corner points.
            room_points_rounded.RemoveColinearPoints(true);
            foreach (Vector2 p in room_points_rounded)
            {
                IfcCartesianPoint point = model.Instances.New<IfcCartesianPoint>();
                
                point.SetXY(p.x, p.y);
                
                contourPoly.Points.Add(point);
            }
            // Closes the polyline by repeating the first point, which assumes at least one point
            // is left after colinear removal.
            IfcCartesianPoint point2 = model.Instances.New<IfcCartesianPoint>();
            point2.SetXY(room_points_rounded[0].x, room_points_rounded[0].y);
            contourPoly.Points.Add(point2);

            return contourPoly;
        }

        /// <summary>
        /// Returns the intersection of the roof surface (X/Y only, Z dropped) with the room
        /// outline, one polygon for each separate overlap region.
        /// Coordinates are scaled by 1,000,000 for Clipper's integer points; for example 2.5
        /// becomes 2500000.
        /// </summary>
        private static List<Poly2> PolygonIntersection(Vector2List poly2, Vector3List poly3)
        {
            // The roof surface is the subject and the room outline is the clip. Both are closed
            // paths, and Z is dropped from the roof points.
            ClipperLib.Clipper c = new ClipperLib.Clipper(0);

            // Scaling by 1,000,000 keeps six decimal places in Clipper's integer coordinates; for
            // example 2.5 becomes 2500000.
            List<ClipperLib.IntPoint> subj = poly3.Cast<Vector3>().Select(a => new ClipperLib.IntPoint(a.x * 1000000.0, a.y * 1000000.0)).ToList();
            List<ClipperLib.IntPoint> clip = poly2.Cast<Vector2>().Select(a => new ClipperLib.IntPoint(a.x * 1000000.0, a.y * 1000000.0)).ToList();
            c.AddPath(subj, ClipperLib.PolyType.ptSubject, true);
            c.AddPath(clip, ClipperLib.PolyType.ptClip, true);

            List<List<ClipperLib.IntPoint>> solution = new List<List<ClipperLib.IntPoint>>();
            // Even-odd filling decides what counts as inside for self-overlapping input, and each
            // output ring becomes one region. Empty overlaps give an empty list.
            c.Execute(ClipperLib.ClipType.ctIntersection, solution, ClipperLib.PolyFillType.pftEvenOdd);

            List<Poly2> regions = new List<Poly2>();
            // Each result ring is a separate overlap region and becomes a polygon of its own.
            foreach (var ring in solution)
            {
                Poly2 p2 = new Poly2();
                foreach (var po in ring)
                {
                    // Scales back and rounds to six decimals, so 2500000 returns as 2.5 with no
                    // floating-point residue.
                    p2.Points.Add(new Vector2(Math.Round(po.X / 1000000.0, 6), Math.Round(po.Y / 1000000.0, 6)));
                }
                // The closed flag and winding are set here, and the caller sets them again on each
                // region before use.
                p2.Closed = true;
                p2.Winding = Cad.CyMath.Util.WindingRule.LEFT_HAND_SCREEN_CS;
                regions.Add(p2);
            }
            return regions;
        }
    }
}
