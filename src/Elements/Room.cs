/*
 * Exports rooms to an IFC model as IfcSpace entities, each attached to a building storey.
 * BuildRooms walks the room collection behind a progress dialog and hands each room to CreateRoom,
 * which uses one transaction per room. CreateRoom writes a 2D footprint curve and a 3D body, which
 * is the room contour extruded from the top of the floor slab. When roofs are given,
 * IntersectLists finds where each roof underside overlaps the footprint in plan, and each overlap
 * that dips below the room top cuts the body through a chain of boolean differences. A room is
 * committed only when validating its transaction reports no errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.IO;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.Extensions;
using Cad.CyGUI;
using Cad.CyCore;
using Cad.CyCore.Collections;
using Cad.CyMath;
using Cad.CyMath.Collections;
using Cad.CyMath.Geo2D;
using Cad.CyMath.Geo3D;
using Cad.CyMath.Util;
using Cad.CyAEC.Model;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Elements.Roof;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.XbimExtensions;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Cad.PlugIns.IfcExport.Resources;
using Cad.PlugIns.IfcExport.Helper;
using System.Windows.Forms;

namespace Cad.PlugIns.IfcExport.Elements
{
    /// <summary>
    /// Holds only static helpers with no fields, so no state is shared between calls and every
    /// entity goes straight into the model passed in.
    /// </summary>
    public class Room
    {
        /// <summary>
        /// Loop through rooms of this item and construct an IfcSpace for each
        /// </summary>
        /// <param name="model">IFC model to add rooms to</param>
        /// <param name="rooms">Collection of rooms</param>
        /// <param name="ifcBuildingStorey">Associated level</param>
        /// <param name="level">Elevation of the level</param>
        /// <param name="roofs">Roofs that may cut the rooms</param>
        /// <param name="presentationLayerAssignment">Layer the room shapes are assigned to</param>
        public static void BuildRooms(XbimModel model, BaseObjectCollList rooms, IfcBuildingStorey ifcBuildingStorey, double level, BaseObjectCollList roofs, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // An empty collection opens no dialog and writes nothing.
            if (rooms.Count > 0)
            {
                //Setup Progress Dialog
                CyProgressDialog prog = new CyProgressDialog();
                // The maximum counts every object in the collection, while only the BRoom entries
                // picked below advance the bar.
                prog.OverallMaximum = rooms.Count;
                prog.OverallText = Strings.strRooms;
                prog.OverallValue = 0;
                prog.ShowBothBars = false;
                prog.Show();

                IEnumerable<BRoom> roomEnumList = rooms.OfType<BRoom>();

                foreach (BRoom room in roomEnumList)
                {
                    // The returned space is not used here; when validation rejects a room,
                    // CreateRoom returns null and the loop goes on with the next room.
                    CreateRoom(model, room, ifcBuildingStorey, level, roofs, presentationLayerAssignment);
                    prog.OverallText = room.Props.ObjectName;
                    // The label shows the room just exported before the bar advances.
                    prog.UpdateOverallProgress(true);
                }
                //Close progress dialog
                prog.Close();
                prog = null;
            }
        }

        /// <summary>
        /// Creates room object to be associated with specified storey, taking into account roof level at this position
        /// </summary>
        /// <param name="model"></param>
        /// <param name="room"></param>
        /// <param name="ifcBuildingStorey"></param>
        /// <param name="level"></param>
        /// <param name="roofs"></param>
        /// <returns></returns>
        private static IfcSpace CreateRoom(XbimModel model, BRoom room, IfcBuildingStorey ifcBuildingStorey, double level, BaseObjectCollList roofs, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // Each room gets its own transaction, so a room that fails validation is left
            // uncommitted without touching rooms already committed.
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Room"))
            {
                //create a NEW IFC Space object 
                IfcSpace ifcSpace = model.Instances.New<IfcSpace>();

                ifcSpace.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcSpace.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                ifcSpace.CompositionType = IfcElementCompositionEnum.ELEMENT;
                ifcSpace.InteriorOrExteriorSpace = IfcInternalOrExternalEnum.INTERNAL;
                ifcSpace.Name = room.Props.ObjectName;
                ifcSpace.LongName = room.Props.ObjectName;

                //--- BUILD BOUNDARY ---

                //define room footprint representation
                IfcShapeRepresentation shapeFootprint = model.Instances.New<IfcShapeRepresentation>();
                // The footprint is a closed 2D polyline in the space's local coordinates, kept
                // beside the body as a second representation.
                shapeFootprint.RepresentationIdentifier = "FootPrint";
                shapeFootprint.RepresentationType = "Curve2D";
                shapeFootprint.ContextOfItems = model.IfcProject.ModelContext();

                // Contour points are rounded and colinear points are removed first, and this same
                // list then feeds the footprint, the extrusion profile and the roof overlap test,
                // so all three use the same vertices.
                Vector2List pointsFootprint = Rounder.GetRoundedVector2List(room.Contour.Points);
                pointsFootprint.RemoveColinearPoints(true);

                var profileFootprint = model.Instances.New<IfcPolyline>();
                IfcCartesianPoint ifcCartesianPoint;

                foreach (var pnt in pointsFootprint)
                {
                    ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
                    ifcCartesianPoint.SetXY(pnt.x, pnt.y);
                    profileFootprint.Points.Add(ifcCartesianPoint);

                }
                //close top boundary poly (boundary still in local space)
                ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
                // IfcPolyline has no closed flag, so the ring is closed by repeating the first
                // point; pointsFootprint must still hold at least one point after colinear
                // removal.
                ifcCartesianPoint.SetXY(pointsFootprint[0].x, pointsFootprint[0].y);
                profileFootprint.Points.Add(ifcCartesianPoint);

                shapeFootprint.Items.Add(profileFootprint);

                //create room representation
                IfcShapeRepresentation shapeModel = model.Instances.New<IfcShapeRepresentation>();
                shapeModel.RepresentationIdentifier = "Body";
                shapeModel.RepresentationType = "SweptSolid";
                shapeModel.ContextOfItems = model.IfcProject.ModelContext();

                //--- PRISM ---

                var profile = model.Instances.New<IfcArbitraryClosedProfileDef>();
                profile.ProfileType = IfcProfileTypeEnum.AREA;
                // BuildPolyline makes fresh point entities instead of reusing the footprint
                // polyline, so the two representations share no instances.
                profile.OuterCurve = BuildPolyline(model, pointsFootprint);

                IfcExtrudedAreaSolid extrudedAreaSolid = model.Instances.New<IfcExtrudedAreaSolid>();
                // Example: a storey height of 2.80 and a floor thickness of 0.20 give a depth of
                // 2.60.
                extrudedAreaSolid.Depth = room.Story.Height - room.Floor.Thickness; //#DE161# minus floor thickness

                //if ceiling is defined, deduct its thickness
                BaseCeiling ceiling = room.Story.GetCeiling();
                // The ceiling is deducted only when no roofs are passed; with roofs, the room top
                // is shaped by the clipping below instead. Example: 2.60 minus a 0.15 ceiling
                // gives 2.45.
                if (ceiling != null && roofs.Count == 0)
                {
                    extrudedAreaSolid.Depth = extrudedAreaSolid.Depth - ceiling.Thickness;
                }

                extrudedAreaSolid.SweptArea = profile;
                extrudedAreaSolid.ExtrudedDirection = model.Instances.New<IfcDirection>();
                extrudedAreaSolid.ExtrudedDirection.SetXYZ(0, 0, 1);

                IfcCartesianPoint cPoint = model.Instances.New<IfcCartesianPoint>();
                // Starting the extrusion at the floor thickness puts the solid on top of the slab,
                // so with the numbers above it spans 0.20 to 2.80 above the space placement.
                cPoint.SetXYZ(0, 0, room.Floor.Thickness); //#DE161# move room up above floor
                extrudedAreaSolid.Position = model.Instances.New<IfcAxis2Placement3D>();
                extrudedAreaSolid.Position.Location = cPoint;

                //#DE363# created Boolean extraction with roof
                if (roofs.Count > 0)
                {
                    // Objects that are not roof shapes fail the cast below and are skipped.
                    foreach (IBaseObject obj in roofs)
                    {
                        //cast to roof shape
                        var roof = obj as FenviVan.BatiAEC.Elements.Roof.BaseRoofShape;

                        //#DE299# #DE344# Obtain roof geometries 
                        if (roof != null)
                        {
                            // Only underside surfaces are used, because those bound the room from
                            // above.
                            foreach (Poly3 roofGeo in roof.GetSurfaces(RoofStyleBaseProperties.RoofSurfaceFlags.Underside))
                            {
                                Vector3List roofGeoPnts = Rounder.GetRoundedVector3List(roofGeo.Points);
                                //get inner area of room contour and roof geometry
                                //process each separate overlap on its own
                                foreach (Poly2 pgon in IntersectLists(pointsFootprint, roofGeoPnts))
                                {
                                    pgon.Closed = true;
                                    pgon.Winding = WindingRule.Negative;
                                    // Lifting an overlap vertex onto this plane gives the roof
                                    // height above that vertex.
                                    Plane roofSurfacePlane = roofGeo.GetPolygonPlane();

                                    // Absolute height of the room top, which starts on the floor
                                    // slab: with level 3.00, floor 0.20 and storey 2.80, Depth is
                                    // 2.60 and the top is 5.80.
                                    double maxRoomZ = extrudedAreaSolid.Depth + room.Story.Level + room.Floor.Thickness;
                                    // A cut is added only when at least one overlap vertex lies
                                    // below the room top; where the roof stays wholly above the
                                    // room, the body is left as it is.
                                    if (pgon.Points.Cast<Vector2>().Select(a => roofSurfacePlane.GetPointInPlane(a.x, a.y)).Any(a => a.z < maxRoomZ))
                                    {

                                        //// Take roof Shape into account

                                        var polyline = model.Instances.New<IfcPolyline>();
                                        foreach (Vector2 pnt in pgon.Points)
                                        {
                                            IfcCartesianPoint point = model.Instances.New<IfcCartesianPoint>();
                                            // Plain 2D points are enough because the bounding
                                            // polygon lies in the XY plane of the half space,
                                            // whose placement below is the identity.
                                            point.X = pnt.x;
                                            point.Y = pnt.y;
                                            polyline.Points.Add(point);
                                        }
                                        //close top boundary poly (boundary still in local space)
                                        ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
                                        ifcCartesianPoint.SetXY(pgon.Points[0].x, pgon.Points[0].y);
                                        polyline.Points.Add(ifcCartesianPoint);

                                        // The polygonal boundary limits the cut to a vertical
                                        // prism over this overlap, so a roof plane does not clip
                                        // parts of the room outside it.
                                        IfcPolygonalBoundedHalfSpace halfSpaceSolid = model.Instances.New<IfcPolygonalBoundedHalfSpace>();
                                        halfSpaceSolid.PolygonalBoundary = polyline;
                                        halfSpaceSolid.Position = model.Instances.New<IfcAxis2Placement3D>();
                                        halfSpaceSolid.Position.Axis = model.Instances.New<IfcDirection>();
                                        halfSpaceSolid.Position.Axis.SetXYZ(0, 0, 1);
                                        halfSpaceSolid.Position.RefDirection = model.Instances.New<IfcDirection>();
                                        halfSpaceSolid.Position.RefDirection.SetXYZ(1, 0, 0);
                                        halfSpaceSolid.Position.Location = model.Instances.New<IfcCartesianPoint>();
                                        halfSpaceSolid.Position.Location.SetXYZ(0, 0, 0);

                                        IfcPlane halfSpaceSurface = model.Instances.New<IfcPlane>();
                                        halfSpaceSurface.Position = model.Instances.New<IfcAxis2Placement3D>();
                                        {
                                            // Inverting the plane's inverse matrix gives the
                                            // plane's own frame; its Z axis becomes the cutting
                                            // plane's normal and its X axis the reference
                                            // direction.
                                            Matrix4 roofMatrix = (roofGeo.GetPolygonPlane().CreateInverseMatrix()).Inverse();
                                            halfSpaceSurface.Position.Axis = model.Instances.New<IfcDirection>();
                                            halfSpaceSurface.Position.Axis.SetXYZ(roofMatrix.ZAxis.x, roofMatrix.ZAxis.y, roofMatrix.ZAxis.z);
                                            halfSpaceSurface.Position.RefDirection = model.Instances.New<IfcDirection>();
                                            halfSpaceSurface.Position.RefDirection.SetXYZ(roofMatrix.XAxis.x, roofMatrix.XAxis.y, roofMatrix.XAxis.z);
                                            halfSpaceSurface.Position.Location = model.Instances.New<IfcCartesianPoint>();
                                            halfSpaceSurface.Position.Location.SetXYZ(roofGeoPnts[0].x, roofGeoPnts[0].y, roofGeoPnts[0].z);

                                            // These assignments replace the axis, direction and
                                            // location set just above. The location kept is the
                                            // first overlap vertex raised onto the roof plane,
                                            // minus level, because the space placement already
                                            // lifts the body by level.
                                            halfSpaceSurface.Position.Axis = model.Instances.New<IfcDirection>();
                                            halfSpaceSurface.Position.Axis.SetXYZ(roofMatrix.ZAxis.x, roofMatrix.ZAxis.y, roofMatrix.ZAxis.z);
                                            halfSpaceSurface.Position.RefDirection = model.Instances.New<IfcDirection>();
                                            halfSpaceSurface.Position.RefDirection.SetXYZ(roofMatrix.XAxis.x, roofMatrix.XAxis.y, roofMatrix.XAxis.z);
                                            halfSpaceSurface.Position.Location = model.Instances.New<IfcCartesianPoint>();
                                            halfSpaceSurface.Position.Location.SetXYZ(pgon.Points[0].x, pgon.Points[0].y, roofSurfacePlane.GetPointInPlane(pgon.Points[0].x, pgon.Points[0].y).z - level);

                                            halfSpaceSolid.BaseSurface = halfSpaceSurface;
                                            // Under IFC, a false agreement flag puts the half
                                            // space on the side that the plane normal points to,
                                            // so the difference removes that side within the
                                            // boundary.
                                            halfSpaceSolid.AgreementFlag = false;

                                            IfcBooleanClippingResult booleanClippingResult = model.Instances.New<IfcBooleanClippingResult>();
                                            booleanClippingResult.Operator = IfcBooleanOperator.DIFFERENCE;
                                            // Cuts are nested. The first cut uses the plain
                                            // extrusion, and each later cut takes the previous
                                            // clipping result as its first operand. Clearing the
                                            // items leaves a single nested result in the
                                            // representation.
                                            if (shapeModel.Items.Any())
                                            {
                                                var item = shapeModel.Items.First;
                                                if (item is IfcExtrudedAreaSolid)
                                                    booleanClippingResult.FirstOperand = (item as IfcExtrudedAreaSolid);
                                                else
                                                    booleanClippingResult.FirstOperand = (item as IfcBooleanClippingResult);
                                            }
                                            else
                                            {
                                                booleanClippingResult.FirstOperand = extrudedAreaSolid;
                                            }
                                            shapeModel.Items.Clear();
                                            booleanClippingResult.SecondOperand = halfSpaceSolid;

                                            //// Take roof Shape into account

                                            shapeModel.RepresentationType = "Clipping";
                                            shapeModel.Items.Add(booleanClippingResult);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    // When no overlap produced a cut, the representation falls back to the plain
                    // extrusion as SweptSolid.
                    if (shapeModel.Items.Any() == false)
                    {
                        shapeModel.RepresentationType = "SweptSolid";
                        shapeModel.Items.Add(extrudedAreaSolid);
                    }
                }
                else
                {
                    //extruded area solid and rep
                    shapeModel.Items.Add(extrudedAreaSolid);
                }

                //--- PLACEMENT ---

                //setup room's local coordinate system/placement
                IfcCartesianPoint startPoint = model.Instances.New<IfcCartesianPoint>();
                // The level is carried by this placement, so footprint and body coordinates stay
                // relative to the level.
                startPoint.SetXYZ(0, 0, level);

                IfcLocalPlacement localPlacement = model.Instances.New<IfcLocalPlacement>();
                IfcAxis2Placement3D axis2Placement3D = model.Instances.New<IfcAxis2Placement3D>();
                axis2Placement3D.Location = startPoint;

                axis2Placement3D.RefDirection = model.Instances.New<IfcDirection>();
                axis2Placement3D.RefDirection.SetXYZ(1, 0, 0);

                axis2Placement3D.Axis = model.Instances.New<IfcDirection>();
                axis2Placement3D.Axis.SetXYZ(0, 0, 1);

                localPlacement.RelativePlacement = axis2Placement3D;
                ifcSpace.ObjectPlacement = localPlacement;

                //--- REPRESENTATION ---

                var rep = model.Instances.New<IfcProductDefinitionShape>();
                // The footprint is added first and the body second.
                rep.Representations.Add(shapeFootprint);
                rep.Representations.Add(shapeModel);
                ifcSpace.Representation = rep;


                //--- RELATION ---

                // Create an aggregation relationship to relate this room to the storey
                IfcRelAggregates rel = model.Instances.New<IfcRelAggregates>();
                // The aggregation is what ties the space to its storey.
                rel.RelatingObject = ifcBuildingStorey;
                rel.RelatedObjects.Add(ifcSpace);

                //Commit changes for this room only if validation succeeds
                if (model.Validate(txn.Modified(), Console.Out, ValidationFlags.Inverses) == 0)
                {
                    // Only after a clean validation is the shape added to the layer and the
                    // transaction committed; otherwise the transaction ends without Commit and the
                    // method returns null.
                    presentationLayerAssignment.AssignedItems.Add(ifcSpace.GetFirstShapeRepresentation());
                    txn.Commit();
                    return ifcSpace;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds polyline using footprint points
        /// </summary>
        /// <param name="model"></param>
        /// <param name="pnts"></param>
        /// <returns></returns>
        internal static IfcPolyline BuildPolyline(XbimModel model, Vector2List pnts)
        {
            //define boundary of ifc room geometry
            IfcPolyline polyline = model.Instances.New<IfcPolyline>();

            //define ifc points
            foreach (Vector2 pnt in pnts)
            {
                // Each call creates new point entities. The list needs at least one point, because
                // the first point is read again at the end to close the ring.
                IfcCartesianPoint point = model.Instances.New<IfcCartesianPoint>();
                point.SetXY(pnt.x, pnt.y);
                polyline.Points.Add(point);
            }
            //close top boundary poly (boundary still in local space)
            IfcCartesianPoint ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
            ifcCartesianPoint.SetXY(pnts[0].x, pnts[0].y);
            polyline.Points.Add(ifcCartesianPoint);

            return polyline;
        }

        /// <summary>
        /// Return 2d representation of inner area between two bounding geometries, one polygon
        /// for each separate overlap.
        /// </summary>
        /// <param name="bottomPlane">points baseplane</param>
        /// <param name="topPlane">top object (ie roof surface)</param>
        /// <returns></returns>
        internal static List<Poly2> IntersectLists(Vector2List bottomPlane, Vector3List topPlane)
        {
            //create instance of clipper
            ClipperLib.Clipper clip = new ClipperLib.Clipper();
            //define faked "points" and first polygon
            List<ClipperLib.IntPoint> topGeometry = topPlane.Cast<Vector3>().Select(v => new ClipperLib.IntPoint(v.x * 1000000, v.y * 1000000)).ToList();
            // Clipper works on integer coordinates, so both outlines are scaled by one million;
            // for example, x 3.25 becomes 3250000. The roof's z values are dropped, which projects
            // the roof surface onto the plan.
            List<ClipperLib.IntPoint> baseGeometry = bottomPlane.Cast<Vector2>().Select(v => new ClipperLib.IntPoint(v.x * 1000000, v.y * 1000000)).ToList();
            //add polygons
            clip.AddPath(topGeometry, ClipperLib.PolyType.ptSubject, closed: true);
            // The roof outline is the subject and the room footprint is the clip polygon; for an
            // intersection, either order gives the same area.
            clip.AddPath(baseGeometry, ClipperLib.PolyType.ptClip, closed: true);
            //create solution
            List<List<ClipperLib.IntPoint>> solution = new List<List<ClipperLib.IntPoint>>();
            // Even-odd filling decides inside and outside. An empty solution means the roof
            // surface does not overlap the room in plan, and the caller then adds no cut.
            clip.Execute(ClipperLib.ClipType.ctIntersection, solution, ClipperLib.PolyFillType.pftEvenOdd);
            //create result geometry: one polygon for each ring of the solution
            List<Poly2> result = new List<Poly2>();
            foreach (var ring in solution)
            {
                Poly2 resultGeo = new Poly2();
                //add points to plane
                foreach (var point in ring)
                {
                    // Dividing by one million restores model units, and rounding to six decimals
                    // removes floating noise, so 3250000 comes back as 3.25.
                    resultGeo.Points.Add(new Vector2(Math.Round(point.X / 1000000.0, 6), Math.Round(point.Y / 1000000.0, 6)));
                }
                resultGeo.Closed = true;
                resultGeo.Winding = WindingRule.Negative;
                result.Add(resultGeo);
            }
            //return geo
            return result;
        }
    }
}
