/*
 * Exports a storey's solid construction elements to an IFC model as building element proxies with
 * faceted boundary representations. BuildSolidConstructions walks the bodies and hands each
 * construction element to BuildSolidConstruction. That method turns the element's mesh faces into
 * an IfcFacetedBrep in its own transaction, and returns null when there is nothing to export or
 * validation fails. Vertices go through a point dictionary shared with the caller, so one rounded
 * coordinate maps to one IfcCartesianPoint. Once a proxy is committed, the caller uses a second
 * transaction to put its shape on the layer and the element on the storey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cad.CyCore;
using Cad.CyCore.Collections;
using Cad.CyCore.Graphics3D;
using Cad.CyGUI;
using Cad.CyMath;
using Cad.CyMath.Geo3D;
using Cad.CyMath.Collections;
using Cad.PlugIns.IfcExport.Helper;
using Cad.PlugIns.IfcExport.Resources;
using Cad.CyVisu.Public;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.TopologyResource;
using Xbim.IO;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.XbimExtensions;

namespace Cad.PlugIns.IfcExport.Elements
{
    public static class SolidConstruction
    {
        #region Methods

        public static void BuildSolidConstructions(XbimModel model, IfcBuildingStorey ifcBuildingStorey, BaseObjectCollList bodies, Dictionary<Vector3, IfcCartesianPoint> points, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // With no bodies, no dialog is shown. The loop below visits only
            // BConstructionalElement items and skips the rest of the list.
            if (bodies.Count > 0)
            {
                CyProgressDialog progressDialog = new CyProgressDialog();
                progressDialog.OverallMaximum = bodies.Count;
                progressDialog.OverallText = Strings.str3DConstructions;
                progressDialog.OverallValue = 0;
                progressDialog.ShowBothBars = false;
                progressDialog.Show();

                foreach (var item in bodies.OfType<BConstructionalElement>())
                {
                    IfcBuildingElementProxy ifcSolidConstruction = BuildSolidConstruction(model, item, progressDialog, points);
                    progressDialog.OverallText = item.ItemDescription;
                    progressDialog.UpdateOverallProgress(true);
                    // A null result means the element was not exported, so nothing is attached to
                    // the storey or layer for it, although the overall progress has already
                    // advanced.
                    if (ifcSolidConstruction != null)
                    {
                        using (XbimReadWriteTransaction txn = model.BeginTransaction("Add SolidConstruction"))
                        {
                            presentationLayerAssignment.AssignedItems.Add(ifcSolidConstruction.GetFirstShapeRepresentation());
                            ifcBuildingStorey.AddElement(ifcSolidConstruction);
                            txn.Commit();
                        }
                    }
                }
                progressDialog.Close();
                progressDialog = null;
            }
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Elements that are not a BMeshObject are converted from a clone of their visualization
        /// object. Returns the committed proxy, or null when the faces hold no points or validation
        /// reports errors; in the error case, the points this call added to the dictionary are
        /// removed again.
        /// </summary>
        private static IfcBuildingElementProxy BuildSolidConstruction(XbimModel model, BConstructionalElement element, CyProgressDialog progress, Dictionary<Vector3, IfcCartesianPoint> points)
        {
            BMeshObject meshObject;
            if (!(element is BMeshObject))
            {
                var visual = element.GetVisualizationObject().Clone(false, false);
                meshObject = new BMeshObject(Cad.CyCore.Application.ActiveDocument, visual, string.Empty);
            }
            else
                meshObject = element as BMeshObject;

            var facesOrig = meshObject.FacesPolys;
            var newPoints = new List<Vector3>();

            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create SolidConstruction"))
            {
                IfcBuildingElementProxy ifcSolid = model.Instances.New<IfcBuildingElementProxy>();
                ifcSolid.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcSolid.OwnerHistory.OwningApplication = model.DefaultOwningApplication;
                ifcSolid.CompositionType = IfcElementCompositionEnum.ELEMENT;
                ifcSolid.Name = element.ItemDescription;

                IfcFacetedBrep facetedBrep = model.Instances.New<IfcFacetedBrep>();
                IfcClosedShell shell = model.Instances.New<IfcClosedShell>();
                facetedBrep.Outer = shell;

                // Counts every vertex of every contour. For example, two faces with one four-point
                // contour each give 8, which becomes the sub-progress maximum; it is advanced once
                // per vertex, shared ones included.
                int pointCount = facesOrig.Cast<Poly3Ex>().Sum(a => a.Contours.Cast<Poly3>().Sum(b => b.Points.Cast<Vector3>().Count()));
                // Returning here leaves the transaction uncommitted, and newPoints is still empty,
                // so the shared dictionary needs no cleanup.
                if (pointCount == 0)
                    return null;

                if (progress != null)
                    progress.SubMaximum = pointCount;
                foreach (Poly3Ex facesPoly3Ex in facesOrig)
                {
                    foreach (Poly3 f in facesPoly3Ex.Contours)
                    {
                        // A contour with an area below 0.001 gets no face, and none of its
                        // vertices are created or cached.
                        if (f.Area < 0.001)
                            continue;
                        IfcFace face = model.Instances.New<IfcFace>();
                        IfcPolyLoop loop = model.Instances.New<IfcPolyLoop>();
                        // Vertices are rounded before lookup, so nearly equal coordinates share
                        // one dictionary key and one IfcCartesianPoint.
                        foreach (var pt in Rounder.GetRoundedVector3List(f.Points))
                        {
                            if (!points.TryGetValue(pt, out IfcCartesianPoint point))
                            {
                                IfcCartesianPoint p = model.Instances.New<IfcCartesianPoint>();
                                p.X = pt.x;
                                p.Y = pt.y;
                                p.Z = pt.z;
                                loop.Polygon.Add(p);
                                // The new point is cached for later faces and elements and
                                // recorded in newPoints, so it can be taken out again if this
                                // transaction is not committed.
                                points.Add(pt, p);
                                newPoints.Add(pt);
                            }
                            else
                            {
                                loop.Polygon.Add(points[pt]);
                            }
                            progress?.UpdateProgress();
                        }
                        // Each contour becomes its own face with a single outer bound, so a
                        // polygon with several contours yields several faces, not one face with
                        // holes.
                        IfcFaceOuterBound bound = model.Instances.New<IfcFaceOuterBound>();
                        bound.Bound = loop;
                        face.Bounds.Add(bound);
                        shell.CfsFaces.Add(face);
                    }
                }
                if (progress != null)
                    progress.ShowBothBars = false;
                IfcShapeRepresentation shape = model.Instances.New<IfcShapeRepresentation>();
                shape.ContextOfItems = model.IfcProject.ModelContext();
                shape.RepresentationType = "Brep";
                shape.RepresentationIdentifier = "Body";
                shape.Items.Add(facetedBrep);

                IfcProductDefinitionShape prodShape = model.Instances.New<IfcProductDefinitionShape>();
                prodShape.Representations.Add(shape);
                ifcSolid.Representation = prodShape;

                // The placement sits at the origin and sets no axes, so the brep vertices keep the
                // absolute coordinates taken from the mesh.
                IfcLocalPlacement localPlacement = model.Instances.New<IfcLocalPlacement>();
                IfcAxis2Placement3D placement = model.Instances.New<IfcAxis2Placement3D>();
                IfcCartesianPoint loc = model.Instances.New<IfcCartesianPoint>();
                loc.SetXYZ(0, 0, 0);
                placement.Location = loc;
                localPlacement.RelativePlacement = placement;
                ifcSolid.ObjectPlacement = localPlacement;

                // Only the entities modified in this transaction are checked, inverse relations
                // included. Any error count above zero skips the commit and falls through to the
                // dictionary cleanup.
                if (model.Validate(txn.Modified(), Console.Out, ValidationFlags.Inverses) == 0)
                {
                    txn.Commit();
                    return ifcSolid;
                }
            }
            // The rolled-back points leave the caller's dictionary with their transaction.
            newPoints.ForEach(pt => points.Remove(pt));
            return null;
        }

        #endregion Private Methods
    }
}
