/*
 * Exports the ceilings of one building story into an Xbim IFC model as IfcSlab elements.
 * BuildCeilings collects the story's ceilings and hands each to CreateCeiling, which works in its
 * own transaction. CreateCeiling extrudes the rounded contour into a solid, then lets Openings and
 * RoofSplit wrap that solid in DIFFERENCE clippings against polygon-bounded half-spaces, and
 * places the slab in the storey. The slab is committed and assigned to the presentation layer only
 * when validation reports no errors. Only then does a second transaction attach a Pset_SlabCommon
 * property set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cad.CyCore;
using Cad.CyCore.Collections;
using Cad.CyAEC;
using Cad.CyAEC.Collections;
using Cad.CyAEC.Model;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Elements.Roof;

using FenviVan.BatiAEC.Elements.Roof;

using ClipperLib;
using Cad.CyMath.Collections;
using Cad.CyMath.Geo2D;
using Cad.CyMath.Geo3D;
using Cad.CyMath.Util;

using Cad.CyMath;
using Cad.PlugIns.IfcExport.Helper;

using Xbim.IO;

using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.SharedBldgElements;

using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.PropertyResource;
using Xbim.Ifc2x3.UtilityResource;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.GeometricModelResource;

using Xbim.XbimExtensions;

namespace Cad.PlugIns.IfcExport.Elements
{
    /// <summary>
    /// Stateless holder of static export helpers; nothing is shared between calls except the
    /// XbimModel passed in.
    /// </summary>
    public class Ceiling
    {
        /// <summary>
        /// level is the story's base elevation and is added to each ceiling's own Level when
        /// placing it; roofs is passed unchanged to RoofSplit for every ceiling, so each ceiling is
        /// cut by every roof of the list.
        /// </summary>
        static public void BuildCeilings(XbimModel model, BStory bStory, IfcBuildingStorey ifcBuildingStorey, double level, BaseObjectCollList roofs, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            BaseObjectCollList baseObjectCollList = AECManager.GetEnvironment(bStory.Document).GetObjects(ObjectSearchScope.BStory, bStory, typeof(BaseCeiling));

            // Automatic ceilings are exported before manual ones, so IFC instances are created in
            // that order; within each group the order of the environment's search result is kept.
            List<BaseCeiling> automaticCeilings = baseObjectCollList.OfType<BaseCeiling>().Where(ceiling => ceiling.Automatic == true).ToList();
            List<BaseCeiling> manualCeilings = baseObjectCollList.OfType<BaseCeiling>().Where(ceiling => ceiling.Automatic == false).ToList();

            // The progress dialog is created and shown only when the story has at least one
            // ceiling of either kind.
            if (automaticCeilings.Count > 0 || manualCeilings.Count > 0)
            {
                // Create a progress dialog
                Cad.CyGUI.CyProgressDialog progressDlg = new Cad.CyGUI.CyProgressDialog();
                progressDlg.OverallMaximum = 1;
                progressDlg.OverallText = Resources.Strings.strCeiling;
                progressDlg.OverallValue = 0;
                progressDlg.ShowBothBars = false;
                progressDlg.Show();

                // Create automatic ceilings
                foreach (BaseCeiling baseCeiling in automaticCeilings)
                {
                    IfcSlab ifcSlab = CreateCeiling(model, bStory, baseCeiling, ifcBuildingStorey, level, roofs, presentationLayerAssignment);
                    if (ifcSlab != null)
                        CreateCeilingSlabProperties(model, ifcSlab, baseCeiling);

                    // The text is set after the ceiling has been exported, so the dialog names the
                    // ceiling just finished, not the next one.
                    progressDlg.OverallText = baseCeiling.ItemDescription;

                    // Update
                    progressDlg.UpdateOverallProgress(true);
                }
                // Create manual ceilings
                foreach (BaseCeiling baseCeiling in manualCeilings)
                {
                    // A null result means validation failed and nothing was committed for this
                    // ceiling, so no property set is created for it.
                    IfcSlab ifcSlab = CreateCeiling(model, bStory, baseCeiling, ifcBuildingStorey, level, roofs, presentationLayerAssignment);
                    if (ifcSlab != null)
                        CreateCeilingSlabProperties(model, ifcSlab, baseCeiling);

                    progressDlg.OverallText = baseCeiling.ItemDescription;

                    // Update
                    progressDlg.UpdateOverallProgress(true);
                }


                // Close the dialog
                progressDlg.Close();
                progressDlg = null;
            }
        }

        /// <summary>
        /// Builds the whole slab inside one transaction; when validation reports errors the
        /// transaction is disposed without Commit and null is returned, which makes the caller skip
        /// the property set.
        /// </summary>
        private static IfcSlab CreateCeiling(XbimModel model, BStory bStory, BaseCeiling baseCeiling, IfcBuildingStorey ifcBuildingStorey, double level, BaseObjectCollList roofs, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Ceiling"))
            {
                IfcSlab ifcSlab = model.Instances.New<IfcSlab>();
                ifcSlab.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcSlab.OwnerHistory.OwningApplication = model.DefaultOwningApplication;
                // IFC expects ObjectType to carry the type name whenever PredefinedType is
                // USERDEFINED, hence the localized ceiling string on the next line.
                ifcSlab.PredefinedType = IfcSlabTypeEnum.USERDEFINED;
                ifcSlab.ObjectType = Resources.Strings.strCeiling;

                IfcShapeRepresentation ifcShapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
                ifcShapeRepresentation.RepresentationIdentifier = "Body";
                ifcShapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();

                IfcArbitraryClosedProfileDef ifcArbitraryClosedProfileDef = model.Instances.New<IfcArbitraryClosedProfileDef>();
                ifcArbitraryClosedProfileDef.ProfileType = IfcProfileTypeEnum.AREA;

                IfcPolyline ifcPolyline = model.Instances.New<IfcPolyline>();

                // The contour is rounded with the same Rounder that RoofSplit applies to the
                // ceiling contour, so the profile and the roof intersections share one coordinate
                // grid.
                Vector2List roundedContour = Rounder.GetRoundedVector2List(baseCeiling.Contour.Points);
                foreach (Vector2 pt in roundedContour)
                {
                    IfcCartesianPoint ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
                    ifcCartesianPoint.SetXY(pt.x, pt.y);
                    ifcPolyline.Points.Add(ifcCartesianPoint);
                }
                // The first point is appended again so the polyline ends where it starts, closing
                // the profile's outer curve; this needs the contour to have at least one point.
                IfcCartesianPoint ifcCartesianPointLast = model.Instances.New<IfcCartesianPoint>();
                ifcCartesianPointLast.SetXY(roundedContour[0].x, roundedContour[0].y);
                ifcPolyline.Points.Add(ifcCartesianPointLast);

                ifcArbitraryClosedProfileDef.OuterCurve = ifcPolyline;

                IfcExtrudedAreaSolid ifcExtrudedAreaSolid = model.Instances.New<IfcExtrudedAreaSolid>();
                // The profile lies at local z = 0 and is extruded along +Z by Thickness, so the
                // solid spans 0 to Thickness in the slab's local system.
                ifcExtrudedAreaSolid.Depth = baseCeiling.Thickness;
                ifcExtrudedAreaSolid.SweptArea = ifcArbitraryClosedProfileDef;
                ifcExtrudedAreaSolid.ExtrudedDirection = model.Instances.New<IfcDirection>();
                ifcExtrudedAreaSolid.ExtrudedDirection.SetXYZ(0, 0, 1);

                IfcCartesianPoint ifcCartesianPointExtrudedAreaLocation = model.Instances.New<IfcCartesianPoint>();
                ifcCartesianPointExtrudedAreaLocation.SetXYZ(0, 0, 0);
                ifcExtrudedAreaSolid.Position = model.Instances.New<IfcAxis2Placement3D>();
                ifcExtrudedAreaSolid.Position.Location = ifcCartesianPointExtrudedAreaLocation;


                // Create openings for ceilings (i.e. stairway openings)
                Openings(model, baseCeiling.Openings, ifcShapeRepresentation, ifcExtrudedAreaSolid);


                // Create Roof Split (if parts given)
                RoofSplit(model, baseCeiling, bStory, level, roofs, ifcShapeRepresentation, ifcExtrudedAreaSolid);


                // If no items are added yet, add the ceiling without clipping
                if (ifcShapeRepresentation.Items.Any() == false)
                {
                    ifcShapeRepresentation.RepresentationType = "SweptSolid";
                    ifcShapeRepresentation.Items.Add(ifcExtrudedAreaSolid);
                }


                // Create placement
                IfcCartesianPoint ifcPlacementPoint = model.Instances.New<IfcCartesianPoint>();
                // Example: level 3.0 and baseCeiling.Level 2.5 give a slab origin at z = 5.5, with
                // x and y left at 0 so contour coordinates stay plan coordinates.
                ifcPlacementPoint.SetXYZ(0, 0, level + baseCeiling.Level);

                IfcLocalPlacement ifcLocalPlacement = model.Instances.New<IfcLocalPlacement>();
                IfcAxis2Placement3D ifcAxis2Placement3D = model.Instances.New<IfcAxis2Placement3D>();
                ifcAxis2Placement3D.Location = ifcPlacementPoint;
                // RefDirection +X and Axis +Z keep the local axes aligned with the global ones;
                // the placement has no PlacementRelTo, so in IFC terms it is absolute.
                ifcAxis2Placement3D.RefDirection = model.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.RefDirection.SetXYZ(1, 0, 0);
                ifcAxis2Placement3D.Axis = model.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.Axis.SetXYZ(0, 0, 1);
                ifcLocalPlacement.RelativePlacement = ifcAxis2Placement3D;
                ifcSlab.ObjectPlacement = ifcLocalPlacement;

                IfcProductDefinitionShape ifcProductDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
                ifcProductDefinitionShape.Representations.Add(ifcShapeRepresentation);
                ifcSlab.Representation = ifcProductDefinitionShape;


                // Add Ceiling to BuildingStorey
                IfcRelContainedInSpatialStructure ifcRelContainedInSpatialStructure = model.Instances.New<IfcRelContainedInSpatialStructure>();
                ifcRelContainedInSpatialStructure.RelatingStructure = ifcBuildingStorey;
                ifcRelContainedInSpatialStructure.RelatedElements.Add(ifcSlab);


                // Only the instances touched by this transaction are validated; error details are
                // written to the console.
                int errCount = model.Validate(txn.Modified(), Console.Out);
                if (errCount == 0)
                {
                    // Assign shape to presentation layer
                    presentationLayerAssignment.AssignedItems.Add(ifcSlab.GetFirstShapeRepresentation());
                    txn.Commit();
                    return ifcSlab;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Cuts each opening out of the ceiling by nesting one boolean DIFFERENCE per opening
        /// around the current body; with an empty list the representation is left untouched.
        /// </summary>
        private static void Openings(XbimModel model, BaseOpeningList openingList, IfcShapeRepresentation ifcShapeRepresentation, IfcExtrudedAreaSolid ifcExtrudedAreaSolid)
        {
            if (openingList.Count > 0)
            {
                foreach (BaseOpening baseOpening in openingList)
                {
                    // The bottom outline of the opening is taken in its own coordinates and moved
                    // into plan coordinates by the opening's transformation matrix.
                    Poly2 poly2 = baseOpening.GetOpeningPoly2(BaseOpening.OpeningContourType.Bottom);
                    poly2.Transform(baseOpening.Transformation.Matrix);
                    // Revert reverses the point order; Closed is then cleared, and unlike the
                    // profile no closing point is repeated in the boundary polyline.
                    poly2.Revert();
                    poly2.Closed = false;

                    IfcPolyline ifcPolyline = model.Instances.New<IfcPolyline>();

                    foreach (Vector2 pt in Rounder.GetRoundedVector2List(poly2.Points))
                    {
                        IfcCartesianPoint ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
                        ifcCartesianPoint.X = pt.x;
                        ifcCartesianPoint.Y = pt.y;
                        ifcPolyline.Points.Add(ifcCartesianPoint);
                    }

                    // The half-space is bounded sideways by the opening outline, with its position
                    // at the local origin, so the outline is used in the same plan coordinates as
                    // the ceiling profile.
                    IfcPolygonalBoundedHalfSpace ifcPolygonalBoundedHalfSpace = model.Instances.New<IfcPolygonalBoundedHalfSpace>();
                    ifcPolygonalBoundedHalfSpace.PolygonalBoundary = ifcPolyline;
                    ifcPolygonalBoundedHalfSpace.Position = model.Instances.New<IfcAxis2Placement3D>();
                    ifcPolygonalBoundedHalfSpace.Position.Location = model.Instances.New<IfcCartesianPoint>();
                    ifcPolygonalBoundedHalfSpace.Position.Location.SetXYZ(0, 0, 0);

                    // The base plane sits at local z = 0 with no Axis set, so its normal is the
                    // default +Z.
                    IfcPlane ifcPlane = model.Instances.New<IfcPlane>();
                    ifcPlane.Position = model.Instances.New<IfcAxis2Placement3D>();
                    ifcPlane.Position.Location = model.Instances.New<IfcCartesianPoint>();
                    ifcPlane.Position.Location.SetXYZ(0, 0, 0);
                    ifcPolygonalBoundedHalfSpace.BaseSurface = ifcPlane;
                    // In IFC a false AgreementFlag puts the half-space material on the side the
                    // normal points to, here above z = 0, so inside the outline it covers the
                    // slab's full thickness.
                    ifcPolygonalBoundedHalfSpace.AgreementFlag = false;


                    IfcBooleanClippingResult ifcBooleanClippingResult = model.Instances.New<IfcBooleanClippingResult>();
                    ifcBooleanClippingResult.Operator = IfcBooleanOperator.DIFFERENCE;
                    // An existing first item, the plain solid or an earlier clipping, becomes the
                    // first operand, so cuts nest: two openings give Clip2(Clip1(solid, H1), H2).
                    if (ifcShapeRepresentation.Items.Any())
                    {
                        IfcRepresentationItem ifcRepresentationItem = ifcShapeRepresentation.Items.First;
                        if (ifcRepresentationItem is IfcExtrudedAreaSolid)
                        {
                            ifcBooleanClippingResult.FirstOperand = ifcRepresentationItem as IfcExtrudedAreaSolid;
                        }
                        else
                        {
                            ifcBooleanClippingResult.FirstOperand = ifcRepresentationItem as IfcBooleanClippingResult;
                        }
                    }
                    else
                    {
                        ifcBooleanClippingResult.FirstOperand = ifcExtrudedAreaSolid;
                    }
                    // The representation is cleared so that it holds only the newest, outermost
                    // clipping result.
                    ifcShapeRepresentation.Items.Clear();
                    ifcBooleanClippingResult.SecondOperand = ifcPolygonalBoundedHalfSpace;

                    ifcShapeRepresentation.RepresentationType = "Clipping";
                    ifcShapeRepresentation.Items.Add(ifcBooleanClippingResult);
                }
            }
        }

        /// <summary>
        /// Cuts the ceiling where a roof's top surface dips below the top of the story; roofs items
        /// that are not BaseRoofShape are skipped, and each overlap of each top surface gets its
        /// own nested DIFFERENCE.
        /// </summary>
        private static void RoofSplit(XbimModel model, BaseCeiling baseCeiling, BStory bStory, double level, BaseObjectCollList roofs, IfcShapeRepresentation ifcShapeRepresentation, IfcExtrudedAreaSolid ifcExtrudedAreaSolid)
        {
            if (roofs.Count > 0)
            {
                foreach (IBaseObject bo in roofs)
                {
                    BaseRoofShape baseRoofShape = bo as BaseRoofShape;
                    if (baseRoofShape != null)
                    {
                        foreach (Poly3 poly3 in baseRoofShape.GetSurfaces(RoofStyleBaseProperties.RoofSurfaceFlags.TopSurface))
                        {
                            // The roof points keep their z here, but PolygonIntersection uses only
                            // x and y, so the overlap is found in plan.
                            Vector3List roofSurfaceVectors = Rounder.GetRoundedVector3List(poly3.Points);

                            // The ceiling contour is rounded the same way as the roof points, so
                            // both outlines share one coordinate grid. Each separate overlap is
                            // cut on its own.
                            foreach (Poly2 foundIntersection in PolygonIntersection(Rounder.GetRoundedVector2List(baseCeiling.Contour.Points), roofSurfaceVectors))
                            {
                                // These settings match what PolygonIntersection already set on
                                // each piece.
                                foundIntersection.Closed = true;
                                foundIntersection.Winding = WindingRule.Clockwise;

                                Plane roofSurfacePlane = poly3.GetPolygonPlane();
                                // The top of the story in absolute height: base level plus story
                                // height.
                                double maxCeilingZ = level + bStory.Height;

                                // Only clip if the roof surface reaches below the top of the story
                                if (foundIntersection.Points.Cast<Vector2>().Select(p => roofSurfacePlane.GetPointInPlane(p)).Any(p => p.z <= maxCeilingZ))
                                {
                                    // Overlap corners become the half-space boundary directly;
                                    // they were already rounded by PolygonIntersection.
                                    IfcPolyline ifcPolyline = model.Instances.New<IfcPolyline>();
                                    foreach (Vector2 corner in foundIntersection.Points)
                                    {
                                        IfcCartesianPoint ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
                                        ifcCartesianPoint.X = corner.x;
                                        ifcCartesianPoint.Y = corner.y;
                                        ifcPolyline.Points.Add(ifcCartesianPoint);
                                    }

                                    IfcPolygonalBoundedHalfSpace ifcPolygonalBoundedHalfSpace = model.Instances.New<IfcPolygonalBoundedHalfSpace>();
                                    ifcPolygonalBoundedHalfSpace.PolygonalBoundary = ifcPolyline;
                                    ifcPolygonalBoundedHalfSpace.Position = model.Instances.New<IfcAxis2Placement3D>();
                                    ifcPolygonalBoundedHalfSpace.Position.Location = model.Instances.New<IfcCartesianPoint>();
                                    ifcPolygonalBoundedHalfSpace.Position.Location.SetXYZ(0, 0, 0);

                                    // Plane lying in the roof surface
                                    IfcPlane ifcPlane = model.Instances.New<IfcPlane>();
                                    ifcPlane.Position = model.Instances.New<IfcAxis2Placement3D>();
                                    // Inverting the plane's inverse matrix yields the
                                    // plane-to-world matrix; its Z axis is the roof plane's normal
                                    // and its X axis a direction within the plane, used for Axis
                                    // and RefDirection below.
                                    Matrix4 planeMatrix = roofSurfacePlane.CreateInverseMatrix().Inverse();
                                    ifcPlane.Position.Axis = model.Instances.New<IfcDirection>();
                                    ifcPlane.Position.Axis.SetXYZ(planeMatrix.ZAxis.x, planeMatrix.ZAxis.y, planeMatrix.ZAxis.z);
                                    ifcPlane.Position.RefDirection = model.Instances.New<IfcDirection>();
                                    ifcPlane.Position.RefDirection.SetXYZ(planeMatrix.XAxis.x, planeMatrix.XAxis.y, planeMatrix.XAxis.z);
                                    ifcPlane.Position.Location = model.Instances.New<IfcCartesianPoint>();
                                    // The plane passes through the first overlap corner at z =
                                    // roof height − level − story height + thickness; example:
                                    // roof height 5.0, level 3.0, story height 2.5, thickness 0.2
                                    // give −0.3.
                                    ifcPlane.Position.Location.SetXYZ(foundIntersection.Points[0].x, foundIntersection.Points[0].y, roofSurfacePlane.GetPointInPlane(foundIntersection.Points[0]).z - level - bStory.Height + baseCeiling.Thickness);
                                    ifcPolygonalBoundedHalfSpace.BaseSurface = ifcPlane;
                                    // As with openings, a false flag puts the material on the side
                                    // the normal points to; which side that is depends on the sign
                                    // of the roof plane's Z axis.
                                    ifcPolygonalBoundedHalfSpace.AgreementFlag = false;

                                    IfcBooleanClippingResult ifcBooleanClippingResult = model.Instances.New<IfcBooleanClippingResult>();
                                    ifcBooleanClippingResult.Operator = IfcBooleanOperator.DIFFERENCE;

                                    // The same nesting as in Openings: the current first item,
                                    // possibly an opening clipping, becomes the first operand of
                                    // the new cut.
                                    if (ifcShapeRepresentation.Items.Any())
                                    {
                                        IfcRepresentationItem ifcRepresentationItem = ifcShapeRepresentation.Items.First;
                                        if (ifcRepresentationItem is IfcExtrudedAreaSolid)
                                            ifcBooleanClippingResult.FirstOperand = ifcRepresentationItem as IfcExtrudedAreaSolid;
                                        else
                                            ifcBooleanClippingResult.FirstOperand = ifcRepresentationItem as IfcBooleanClippingResult;
                                    }
                                    else
                                    {
                                        ifcBooleanClippingResult.FirstOperand = ifcExtrudedAreaSolid;
                                    }
                                    ifcShapeRepresentation.Items.Clear();
                                    ifcBooleanClippingResult.SecondOperand = ifcPolygonalBoundedHalfSpace;

                                    ifcShapeRepresentation.RepresentationType = "Clipping";
                                    ifcShapeRepresentation.Items.Add(ifcBooleanClippingResult);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Despite the names, poly2 is the ceiling contour (clip) and poly3 the roof surface
        /// (subject); for an intersection the roles are interchangeable.
        /// </summary>
        private static List<Poly2> PolygonIntersection(Vector2List poly2, Vector3List poly3)
        {
            // via Clipper Lib

            Clipper c = new Clipper();
            // Clipper works on integer coordinates, so every value is multiplied by 1,000,000,
            // which keeps six decimal places; for example x = 1.25 becomes 1250000. Roof z values
            // are dropped.
            List<IntPoint> subj = new List<IntPoint>(poly3.Cast<Vector3>().Select(p => new IntPoint(p.x * 1000000, p.y * 1000000)));
            List<IntPoint> clip = new List<IntPoint>(poly2.Cast<Vector2>().Select(p => new IntPoint(p.x * 1000000, p.y * 1000000)));

            c.AddPath(subj, PolyType.ptSubject, true);
            c.AddPath(clip, PolyType.ptClip, true);

            List<List<IntPoint>> solution = new List<List<IntPoint>>();

            // Even-odd filling decides what counts as inside when a path crosses itself.
            c.Execute(ClipType.ctIntersection, solution, PolyFillType.pftEvenOdd);

            List<Poly2> returnValue = new List<Poly2>();
            // Every result path becomes a Poly2 of its own, so several separate pieces where the
            // roof and ceiling overlap stay apart. An empty list means no overlap.
            foreach (List<IntPoint> path in solution)
            {
                Poly2 piece = new Poly2();
                foreach (IntPoint pt in path)
                {
                    // Dividing by 1,000,000 undoes the scaling, and Math.Round to six decimals
                    // removes floating noise; for example 1250000 becomes 1.25 again.
                    piece.Points.Add(new Vector2(Math.Round(pt.X / 1000000.0, 6), Math.Round(pt.Y / 1000000.0, 6)));
                }
                piece.Closed = true;
                piece.Winding = WindingRule.Clockwise;
                returnValue.Add(piece);
            }

            return returnValue;
        }

        /// <summary>
        /// Runs only after the slab was committed. The properties get their own transaction, so if
        /// their validation reports errors only the property set is dropped and the slab stays.
        /// </summary>
        private static void CreateCeilingSlabProperties(XbimModel model, IfcSlab ifcSlab, BaseCeiling baseCeiling)
        {
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create CeilingSlabProperties"))
            {
                // The property set and its relationship take the project's OwnerHistory, not the
                // slab's own.
                CreateCeilingSlabProperties(model, ifcSlab, model.IfcProject.OwnerHistory, baseCeiling);

                int errCount = model.Validate(txn.Modified(), Console.Out);
                if (errCount == 0)
                {
                    txn.Commit();
                }
            }
        }

        /// <summary>
        /// Builds the standard Pset_SlabCommon set with two properties and links it to the slab; it
        /// relies on the caller's open transaction.
        /// </summary>
        private static void CreateCeilingSlabProperties(XbimModel model, IfcSlab ifcSlab, IfcOwnerHistory ifcOwnerHistory, BaseCeiling baseCeiling)
        {
            IfcPropertySingleValue referenceValue = model.Instances.New<IfcPropertySingleValue>(pv =>
            {
                pv.Name = "Reference";
                // Reference holds the source ceiling's GUID in the default Guid string format,
                // which ties the IFC slab back to its ceiling object.
                pv.NominalValue = new IfcIdentifier(baseCeiling.ObjectGuid.ToString());
            });

            IfcPropertySingleValue externalValue = model.Instances.New<IfcPropertySingleValue>(pv =>
            {
                pv.Name = "IsExternal";
                // IsExternal is false for every exported ceiling, whatever its position in the
                // building.
                pv.NominalValue = new IfcBoolean(false);
            });

            IfcPropertySet ifcPropertySet = model.Instances.New<IfcPropertySet>(ps =>
            {
                ps.OwnerHistory = ifcOwnerHistory;
                ps.Name = "Pset_SlabCommon";
                ps.Description = "Property Set";
                ps.HasProperties.Add(referenceValue);
                ps.HasProperties.Add(externalValue);
            });

            // The relationship is not kept in a variable; creating it in the model is enough to
            // attach the property set to the slab.
            model.Instances.New<IfcRelDefinesByProperties>(rdp =>
            {
                rdp.OwnerHistory = ifcOwnerHistory;
                rdp.Name = "Property Association";
                rdp.Description = "PropertySet associated to ceiling";
                rdp.RelatedObjects.Add(ifcSlab);
                rdp.RelatingPropertyDefinition = ifcPropertySet;
            });
        }

	}
}
