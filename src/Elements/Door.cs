/*
 * Exports the doors hosted in a wall into an IFC model. For each door child it cuts a wall
 * opening, builds a faceted boundary-representation door from the door's cloned mesh, and attaches
 * a property set that carries the source object's identifier. Build runs in its own transaction
 * and shares the caller's point table, so equal rounded coordinates reuse one IfcCartesianPoint
 * across doors. If validation fails, Build takes its added points back out of the table and
 * returns null, and then no properties are written. A separate transaction writes the properties
 * afterwards, and the progress dialog's sub-bar tracks each door vertex by vertex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cad.PlugIns.IfcExport.Helper;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.SharedBldgElements;

using Xbim.IO;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.TopologyResource;
using Cad.CyCore.Graphics3D;
using Cad.CyMath.Collections;
using Cad.CyVisu.Public;
using Cad.CyMath;
using Xbim.Ifc2x3.GeometryResource;
using Cad.CyMath.Geo3D;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.XbimExtensions;
using Xbim.Ifc2x3.ProductExtension;
using Cad.CyGUI;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.PropertyResource;
using Xbim.Ifc2x3.UtilityResource;
using Cad.CyAEC.Elements;
using Cad.CyCore;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.Extensions;



namespace Cad.PlugIns.IfcExport.Elements
{
    public class Door
    {    
        /// <summary>
        /// The points table comes from the caller, so vertices created for earlier doors or
        /// elements can be reused, and entries this method adds stay in it for later calls.
        /// </summary>
        public static void BuildDoors(XbimModel model, BaseWall baseWall, IfcBuildingStorey ifcBuildingStorey, IfcWallStandardCase ifcWallStandardCase, Dictionary<Vector3, IfcCartesianPoint> points,CyProgressDialog progressBar,IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // Only BaseDoor children of the wall are exported; other child kinds are skipped by
            // OfType.
            foreach (BaseDoor child in baseWall.Children.OfType<BaseDoor>())
            {
                progressBar.SubText = child.ItemDescription;
                // The sub-bar is reset for each door, and Build later sets its maximum to that
                // door's vertex count.
                progressBar.SubValue = 0;
                progressBar.ShowBothBars = true;
                // Pumps the Windows message queue so the dialog can repaint during the long export
                // loop.
                System.Windows.Forms.Application.DoEvents();
                //Construct Opening
                IfcOpeningElement openingElement = Buildings.OpeningBuilder.BuildWallOpening(model, child, baseWall, ifcBuildingStorey, ifcWallStandardCase);

                //Build Door
                IfcDoor door = Build(model, child, openingElement, points, progressBar,presentationLayerAssignment,ifcBuildingStorey);

                //Build Door Properties
                if (door != null)
                {
                    // Runs only for doors whose geometry passed validation and was committed.
                    BuildDoorProperties(model, door, child);
                }
            }
        }

        /// <summary>
        /// Builds IFC Door and updates model
        /// </summary>
        /// <param name="model">Model to be updated</param>
        /// <param name="baseDoor">Source Door</param>
        /// <param name="openingElement">IfcOpeningElement</param>
        /// <param name="points">reference table for cartesian points</param>
        /// <param name="presentationLayerAssignment">used for registration of shape representation in presentation group to have it in right layer</param>
        /// <param name="ifcBuildingStorey">used to register this door to right building story it is placed on</param>
        /// <returns></returns>
        private static IfcDoor Build(XbimModel model, BaseDoor baseDoor, IfcOpeningElement openingElement, Dictionary<Vector3, IfcCartesianPoint> points,CyProgressDialog progressBar,IfcPresentationLayerAssignment presentationLayerAssignment,IfcBuildingStorey ifcBuildingStorey)
        {
            // Tracks keys this call adds to the shared points table, so they can be removed again
            // if the transaction ends without Commit.
            List<Vector3> newPoints = new List<Vector3>();
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Door"))
            {
                IfcDoor ifcDoor = model.Instances.New<IfcDoor>();
                ifcDoor.Name = baseDoor.ItemDescription;
                ifcDoor.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcDoor.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                
                // Height and width are copied as they are, with no unit conversion in this method.
                ifcDoor.OverallHeight = baseDoor.Height;
                ifcDoor.OverallWidth = baseDoor.Width;

                //Cloning is to garantee properly scaled Door
                ISceneNode sceneNodeCloned = baseDoor.GetVisualizationObject().Clone(false, false);
                // The faces come from a mesh wrapper around the cloned scene node. Each Poly3Ex
                // can hold several contours, and each contour becomes its own face below.
                Poly3ExList polyList = new BMeshObject(Application.ActiveDocument, sceneNodeCloned, string.Empty).FacesPolys;

                IfcFacetedBrep ifcFacetedBrep = model.Instances.New<IfcFacetedBrep>();
                IfcClosedShell ifcClosedShell = model.Instances.New<IfcClosedShell>();

                ifcFacetedBrep.Outer = ifcClosedShell;

                // The maximum counts the raw contour points before rounding and colinear removal.
                // For example, contours of 4 and 6 points give 10. Because UpdateProgress runs
                // only for the points that remain, the bar can stop short of its maximum.
                progressBar.SubMaximum = polyList.Cast<Poly3Ex>().Sum(geom => geom.Contours.Cast<Poly3>().Sum(p => p.Points.Cast<Vector3>().Count()));

                foreach (Poly3Ex polyEx in polyList)
                {
                    foreach (Poly3 contour in polyEx.Contours)
                    {
                        IfcFace ifcFace = model.Instances.New<IfcFace>();
                        IfcPolyLoop ifcPolyLoop = model.Instances.New<IfcPolyLoop>();

                        // Rounding runs on a clone of the contour's point list. Nearly equal
                        // coordinates then produce the same Vector3 key and share one
                        // IfcCartesianPoint.
                        Vector3List roundedPoints = Rounder.GetRoundedVector3List(contour.Points.Clone() as Vector3List);
                        // Dropping colinear points leaves fewer vertices in each poly loop.
                        roundedPoints.RemoveColinearPoints(true);
                        foreach (Vector3 point in roundedPoints)
                        {
                            IfcCartesianPoint ifcCartesianPoint;
                            // Looks up the rounded vector. On a miss, a new point entity is
                            // created, stored in the shared table and recorded in newPoints for
                            // rollback.
                            if (!points.TryGetValue(point, out ifcCartesianPoint))
                            { //point doesnt exist

                                ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
                                ifcCartesianPoint.X = point.x;
                                ifcCartesianPoint.Y = point.y;
                                ifcCartesianPoint.Z = point.z;

                                ifcPolyLoop.Polygon.Add(ifcCartesianPoint);

                                points.Add(point, ifcCartesianPoint);
                                newPoints.Add(point);
                            }
                            else
                            {//Point already exist
                                // Reuses the entity from the table, which is the same one
                                // TryGetValue already returned.
                                ifcPolyLoop.Polygon.Add(points[point]);
                            }
                            progressBar.UpdateProgress();
                        }

                        // Every contour is written as an outer bound of its own face. Contours are
                        // never combined into one face with inner bounds.
                        IfcFaceOuterBound ifcFaceOuterBound = model.Instances.New<IfcFaceOuterBound>();
                        ifcFaceOuterBound.Bound = ifcPolyLoop;
                        ifcFace.Bounds.Add(ifcFaceOuterBound);

                        ifcClosedShell.CfsFaces.Add(ifcFace);

                    }
                }


                // Hides the secondary bar once all vertices of this door are processed.
                progressBar.ShowBothBars = false;

                //Representation itself
                IfcShapeRepresentation ifcShapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
                // Attaches the representation to the project's model context so that it belongs to
                // the model's geometric context.
                ifcShapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();
                ifcShapeRepresentation.RepresentationType = "Brep";
                ifcShapeRepresentation.RepresentationIdentifier = "Body";
                ifcShapeRepresentation.Items.Add(ifcFacetedBrep);
               

                //ProductDefinitonShape
                IfcProductDefinitionShape ifcProductDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
                ifcProductDefinitionShape.Representations.Add(ifcShapeRepresentation);
                
                ifcDoor.Representation = ifcProductDefinitionShape;

                //ProductCoordinateSystem
                IfcLocalPlacement ifcLocalPlacement = model.Instances.New<IfcLocalPlacement>();
                IfcAxis2Placement3D ifcAxis2Placement3D = model.Instances.New<IfcAxis2Placement3D>();

                IfcCartesianPoint ifcCartesianPointLocation = model.Instances.New<IfcCartesianPoint>();
                // The placement sits at the origin with the X axis as reference and Z as axis, so
                // the brep coordinates are used as they are. No PlacementRelTo is set.
                ifcCartesianPointLocation.SetXYZ(0, 0, 0);
                ifcAxis2Placement3D.Location = ifcCartesianPointLocation;

                ifcAxis2Placement3D.RefDirection = model.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.RefDirection.SetXYZ(1,0,0);

                ifcAxis2Placement3D.Axis = model.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.Axis.SetXYZ(0,0,1);

                
                ifcLocalPlacement.RelativePlacement = ifcAxis2Placement3D;
                ifcDoor.ObjectPlacement = ifcLocalPlacement;

                //SAVING STEPS
                if (model.Validate(txn.Modified(), Console.Out) == 0)
                {
                    //Add Door to Opening
                    IfcRelFillsElement ifcRelFillsElement = model.Instances.New<IfcRelFillsElement>();
                    // Links the door to the opening built for it in BuildDoors, which fills the
                    // opening.
                    ifcRelFillsElement.RelatingOpeningElement = openingElement;
                    ifcRelFillsElement.RelatedBuildingElement = ifcDoor;

                    //Door register
                    // new relationship to storey

                    IfcRelContainedInSpatialStructure spatialStructure =
                        model.Instances.New<IfcRelContainedInSpatialStructure>();
                    // Places the door in the given storey through a new containment relation for
                    // this door alone.
                    spatialStructure.RelatingStructure = ifcBuildingStorey;
                    spatialStructure.RelatedElements.Add(ifcDoor);

                    //Register Shape Representation to presentation Layer
                    presentationLayerAssignment.AssignedItems.Add(ifcDoor.GetFirstShapeRepresentation());

                    // Commits the door, its geometry, placement and relations together; the
                    // relations are created after validation and are not part of the checked set.
                    txn.Commit();

                    return ifcDoor;
                }
            }

            // The rolled-back points leave the shared table with their transaction.
            newPoints.ForEach(point => points.Remove(point));
            // A null result makes BuildDoors skip the property set for this door.
            return null;
        }


        /// <summary>
        /// Builds Door Functional Properties
        /// </summary>
        /// <param name="model"></param>
        /// <param name="ifcDoor"></param>
        /// <param name="baseDoor"></param>
        private static void BuildDoorProperties(XbimModel model, IfcDoor ifcDoor, BaseDoor baseDoor)
        {
            // Runs in its own transaction, so a failed property set leaves the committed door in
            // place.
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create DoorProperties"))
            {

                // Uses the project's owner history for the property entities, not the door's own
                // owner history.
                BuildDoorProperties(model, ifcDoor, model.IfcProject.OwnerHistory, baseDoor);

                // When validation reports problems the properties are not committed, and the
                // caller gets no signal of this.
                if (model.Validate(txn.Modified(), Console.Out) == 0)
                {
                    txn.Commit();
                }


            }
        }

        /// <summary>
        /// Creates one single-value property, a property set holding it, and a relation binding
        /// that set to the door. It must run inside an open transaction, which the three-argument
        /// overload provides.
        /// </summary>
        private static void BuildDoorProperties(XbimModel model, IfcDoor ifcDoor, IfcOwnerHistory ifcOwnerHistory, BaseDoor baseDoor)
        {
            

            IfcPropertySingleValue referenceValue =
                model.Instances.New<IfcPropertySingleValue>(i =>
                                                                {
                                                                    i.Name = "Reference";
                                                                    // The source object's GUID is stored as text, which
                                                                    // ties the IFC door back to its BaseDoor.
                                                                    i.NominalValue = new IfcIdentifier(baseDoor.ObjectGuid.ToString());
                                                                });

            IfcPropertySet ifcPropertySet =
                model.Instances.New<IfcPropertySet>(i =>
                                                        {
                                                            i.OwnerHistory = ifcOwnerHistory;
                                                            // Uses the standard common door property set name,
                                                            // but the only property written to it is Reference.
                                                            i.Name = "Pset_DoorCommon";
                                                            i.Description = "Property Set";
                                                            i.HasProperties.Add(referenceValue);
                                                        });

            // The relation is not kept in a variable; its existence in the model is what connects
            // the property set to the door.
            model.Instances.New<IfcRelDefinesByProperties>(i =>
                                                               {
                                                                   i.OwnerHistory = ifcOwnerHistory;
                                                                   i.Name = "Property Association";
                                                                   i.Description = "PropertySet associated to door";
                                                                   i.RelatedObjects.Add(ifcDoor);
                                                                   i.RelatingPropertyDefinition = ifcPropertySet;
                                                               });
        }
        
    }
}
