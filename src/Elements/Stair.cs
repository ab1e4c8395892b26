/*
 * Exports the stairs of one storey as IfcStair elements, each with a faceted boundary
 * representation built from its visualization mesh. BuildStairs filters the stairs by parent
 * storey and gives each match its own progress dialog. BuildStair builds the stair in one
 * transaction and returns it only when validation passes; the caller then attaches it to the
 * storey and presentation layer in a second transaction. Vertices are reused through the point
 * cache held by the export data, and a rolled-back stair's new points are removed from it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Model;
using Cad.CyCore.Collections;
using Cad.CyCore.Graphics3D;
using Cad.CyGUI;
using Cad.CyMath;
using Cad.CyMath.Collections;
using Cad.CyMath.Geo3D;
using Cad.PlugIns.IfcExport.Helper;
using Cad.PlugIns.IfcExport.Resources;
using Cad.CyVisu.Public;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.IO;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.TopologyResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.XbimExtensions;

namespace Cad.PlugIns.IfcExport.Elements
{
    public static class Stair
    {
        #region Methods

        /// <summary>
        /// Build stairs and stair landings of a storey.
        /// </summary>
        /// <param name="model">Interface to Ifc model.</param>
        /// <param name="stairs">Stairs found in Cyclone model.</param>
        /// <param name="ifcBuildingStorey">Storey containing the stairs.</param>
        /// <param name="story">The corresponding storey in Cyclone.</param>
        /// <param name="exportData">Data of ifc export.</param>
        /// <param name="presentationLayerAssignment">Assign objects to the "Stairs", the container of stairs and stair landings. </param>
        public static void BuildStairs(XbimModel model, BaseObjectCollList stairs, IfcBuildingStorey ifcBuildingStorey, BStory story, IfcExportData exportData, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // Only BaseStair items whose ParentStory is this storey are exported; the other items
            // get no dialog.
            foreach (BaseStair stair in stairs.OfType<BaseStair>())
            {
                if (stair.ParentStory == story)
                {
                    // A fresh dialog is shown and closed for each matching stair. Its overall
                    // maximum is the size of the whole list, so each stair moves it by at most one
                    // step.
                    CyProgressDialog progressDialog = new CyProgressDialog();
                    progressDialog.OverallMaximum = stairs.Count;
                    progressDialog.OverallText = Strings.strStairs;
                    progressDialog.OverallValue = 0;
                    progressDialog.ShowBothBars = false;
                    progressDialog.Show();

                    IfcStair ifcStair = BuildStair(model, stair, exportData, progressDialog);
                    // The overall text and progress change only for stairs that were built. A null
                    // stair is skipped, and its dialog is still closed.
                    if (ifcStair != null)
                    {
                        progressDialog.OverallText = stair.ItemDescription;
                        progressDialog.UpdateOverallProgress(true);
                        using (XbimReadWriteTransaction txn = model.BeginTransaction("Add Stair"))
                        {
                            presentationLayerAssignment.AssignedItems.Add(ifcStair.GetFirstShapeRepresentation());
                            ifcBuildingStorey.AddElement(ifcStair);
                            txn.Commit();
                        }
                    }
                    progressDialog.Close();
                    progressDialog = null;
                }
            }
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Build current ifc stair.
        /// </summary>
        /// <param name="model">Interrface to ifc model.</param>
        /// <param name="stair">Current stair in Cyclone to export.</param>
        /// <param name="exportData">Data of ifc export.</param>
        /// <param name="progress">Progress bar for GUI update.</param>
        /// <returns>Ifc stair.</returns>
        private static IfcStair BuildStair(XbimModel model, BaseStair stair, IfcExportData exportData, CyProgressDialog progress)
        {
            // Holds the rounded positions this call adds to the shared point cache, so they can be
            // removed if the stair is not committed.
            List<Vector3> newPoints = new List<Vector3>();
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Stair"))
            {
                IfcStair ifcStair = model.Instances.New<IfcStair>();
                ifcStair.Name = stair.ItemDescription;
                ifcStair.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcStair.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                // Unlike the solid construction export, every stair is converted through a clone
                // of its visualization object into a temporary BMeshObject.
                ISceneNode clone = stair.GetVisualizationObject().Clone(false, false);
                BMeshObject meshObject = new BMeshObject(Cad.CyCore.Application.ActiveDocument, clone, string.Empty);
                Poly3ExList facesOrig = meshObject.FacesPolys;

                IfcFacetedBrep facetedBrep = model.Instances.New<IfcFacetedBrep>();
                IfcClosedShell shell = model.Instances.New<IfcClosedShell>();
                facetedBrep.Outer = shell;

                // Progress is dereferenced without a null check here and in the loop, so callers
                // must pass a dialog. The sub maximum counts every contour vertex; for example,
                // one face with a 4-point and a 3-point contour gives 7.
                progress.ShowBothBars = true;
                progress.SubMaximum = facesOrig.Cast<Poly3Ex>().Sum(a => a.Contours.Cast<Poly3>().Sum(b => b.Points.Cast<Vector3>().Count()));
                // DoEvents lets the dialog repaint and respond while the export loop holds the UI
                // thread.
                System.Windows.Forms.Application.DoEvents();
                foreach (Poly3Ex facesPoly3Ex in facesOrig)
                {
                    foreach (Poly3 f in facesPoly3Ex.Contours)
                    {
                        // No area filter or empty-mesh check applies here: every contour becomes a
                        // face, and a stair without points still gets an empty shell that goes to
                        // validation.
                        IfcFace face = model.Instances.New<IfcFace>();
                        IfcPolyLoop loop = model.Instances.New<IfcPolyLoop>();
                        foreach (var pt in Rounder.GetRoundedVector3List(f.Points))
                        {
                            // Rounded vertices are looked up in the export's point cache, so an
                            // IfcCartesianPoint that already exists is reused instead of created
                            // again.
                            if (!exportData.Points.TryGetValue(pt, out IfcCartesianPoint point))
                            {
                                IfcCartesianPoint p = model.Instances.New<IfcCartesianPoint>();
                                p.X = pt.x;
                                p.Y = pt.y;
                                p.Z = pt.z;
                                loop.Polygon.Add(p);
                                exportData.Points.Add(pt, p);
                                newPoints.Add(pt);
                            }
                            else
                            {
                                loop.Polygon.Add(exportData.Points[pt]);
                            }

                            progress.UpdateProgress();
                            System.Windows.Forms.Application.DoEvents();
                        }
                        // Each contour is written as a separate face with a single outer bound.
                        IfcFaceOuterBound bound = model.Instances.New<IfcFaceOuterBound>();
                        bound.Bound = loop;
                        face.Bounds.Add(bound);
                        shell.CfsFaces.Add(face);
                    }
                }

                progress.ShowBothBars = false;
                IfcShapeRepresentation shape = model.Instances.New<IfcShapeRepresentation>();
                shape.ContextOfItems = model.IfcProject.ModelContext();
                shape.RepresentationType = "Brep";
                shape.RepresentationIdentifier = "Body";
                shape.Items.Add(facetedBrep);

                IfcProductDefinitionShape prodShape = model.Instances.New<IfcProductDefinitionShape>();
                prodShape.Representations.Add(shape);
                ifcStair.Representation = prodShape;

                IfcLocalPlacement localPlacement = model.Instances.New<IfcLocalPlacement>();
                IfcAxis2Placement3D placement = model.Instances.New<IfcAxis2Placement3D>();
                IfcCartesianPoint loc = model.Instances.New<IfcCartesianPoint>();
                // The placement location is the center of the stair's bounding sphere, rounded
                // with the same Rounder as the vertices.
                Vector3 originOfShapeRepresentation = Rounder.GetRoundedVector3(stair.GetBounds().SphereCenter);
                loc.SetXYZ(originOfShapeRepresentation.x, originOfShapeRepresentation.y, originOfShapeRepresentation.z);
                placement.Location = loc;
                localPlacement.RelativePlacement = placement;
                ifcStair.ObjectPlacement = localPlacement;

                // Validation covers the entities touched in this transaction, inverses included. A
                // nonzero error count leaves the transaction uncommitted and leads to the cache
                // cleanup below.
                if (model.Validate(txn.Modified(), Console.Out, ValidationFlags.Inverses) == 0)
                {
                    txn.Commit();
                    return ifcStair;
                }
            }
            // The rolled-back points leave the point cache with their transaction.
            newPoints.ForEach(pt => exportData.Points.Remove(pt));
            return null;
        }

        #endregion Private Methods
    }
}
