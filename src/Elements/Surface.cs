/*
 * Exports surface objects to an IFC model as building element proxies with faceted
 * boundary-representation geometry. For each surface, the mesh faces are taken from a clone of its
 * visualization node. Every contour becomes one face made of cartesian points. A point dictionary
 * passed in by the caller is shared across calls so that equal rounded coordinates reuse one
 * IfcCartesianPoint entity. Each proxy that passes validation is then added to the presentation
 * layer and the building storey in a second transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cad.CyCore;
using Cad.CyCore.Graphics3D;
using Cad.CyCore.Collections;
using Cad.CyMath.Collections;
using Cad.CyMath.Geo3D;
using Cad.CyMath;
using Cad.CyAEC;
using Cad.CyGUI;
using Cad.CyVisu.Public;
using Xbim.IO;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.UtilityResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.TopologyResource;
using Xbim.Ifc2x3.GeometricModelResource;

using Cad.PlugIns.IfcExport.Helper;
using Cad.PlugIns.IfcExport.Resources;
using Cad.PlugIns.SurfaceEditor;

namespace Cad.PlugIns.IfcExport.Elements
{
	public static class Surface
	{
		/// <summary>
		/// The points dictionary belongs to the caller and grows as surfaces are exported, so later
		/// surfaces can reuse points created by earlier ones.
		/// </summary>
		public static void BuildSurfaces(XbimModel model, IfcBuildingStorey ifcBuildingStorey, BaseObjectCollList surfaces, Dictionary<Vector3, IfcCartesianPoint> points, IfcPresentationLayerAssignment presentationLayerAssignment)
		{
			if (surfaces.Count > 0)
			{
				CyProgressDialog progressDialog = new CyProgressDialog();
				progressDialog.OverallMaximum = surfaces.Count;
				progressDialog.OverallText	 = Strings.strSurfaces;
				progressDialog.OverallValue	= 0;
				progressDialog.ShowBothBars	= false;
				progressDialog.Show();
				
				foreach (BaseSurface baseSurface in surfaces.OfType<BaseSurface>())
				{
					// The progress dialog is passed down so CreateSurface can drive the sub bar
					// point by point.
					IfcBuildingElementProxy ifcBuildingElementProxy = CreateSurface(model, baseSurface, progressDialog, points);

					progressDialog.OverallText = baseSurface.ItemDescription;
					progressDialog.UpdateOverallProgress(true);
					
					if (ifcBuildingElementProxy != null)
					{
						// Runs only for a proxy that validated and was committed, because
						// CreateSurface returns null otherwise.
						using (XbimReadWriteTransaction txn = model.BeginTransaction("Add Surface"))
						{
							presentationLayerAssignment.AssignedItems.Add(ifcBuildingElementProxy.GetFirstShapeRepresentation());
							ifcBuildingStorey.AddElement(ifcBuildingElementProxy);
							
							txn.Commit();
						}
					}
				}

				progressDialog.Close();
				progressDialog = null;
			}
		}

		/// <summary>
		/// Returns null when the mesh has no points or when validation fails. In the failure case,
		/// any points this call added to the shared cache are removed again.
		/// </summary>
		private static IfcBuildingElementProxy CreateSurface(XbimModel model, BaseSurface baseSurface, CyProgressDialog progressDialog, Dictionary<Vector3, IfcCartesianPoint> points)
		{
			// Works on a clone of the visualization node, so building the BMeshObject does not
			// touch the surface's own scene node.
			ISceneNode sceneNode = baseSurface.GetVisualizationObject().Clone(false, false);
			Poly3ExList poly3ExList = new BMeshObject(Cad.CyCore.Application.ActiveDocument, sceneNode, string.Empty).FacesPolys;
			List<Vector3> newPoints = new List<Vector3>();

			using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Surface"))
			{
				IfcBuildingElementProxy ifcBuildingElementProxy  = model.Instances.New<IfcBuildingElementProxy>();
				ifcBuildingElementProxy.OwnerHistory.OwningUser = model.DefaultOwningUser;
				ifcBuildingElementProxy.OwnerHistory.OwningApplication = model.DefaultOwningApplication;
				ifcBuildingElementProxy.CompositionType = IfcElementCompositionEnum.ELEMENT;
				ifcBuildingElementProxy.Name = baseSurface.ItemDescription;

				IfcFacetedBrep ifcFacetedBrep = model.Instances.New<IfcFacetedBrep>();

				IfcClosedShell ifcClosedShell = model.Instances.New<IfcClosedShell>();
				ifcFacetedBrep.Outer = ifcClosedShell;

				// Counts every corner of every contour. The total is used both to spot an empty
				// mesh and as the sub progress maximum.
				int pointCount = poly3ExList.Cast<Poly3Ex>().Sum(poly3Ex => poly3Ex.Contours.Cast<Poly3>().Sum(poly3 => poly3.Points.Cast<Vector3>().Count()));
				// This return leaves the transaction uncommitted. No points have been cached yet,
				// so there is nothing to clean up.
				if (pointCount == 0)
				{
					return null;
				}

				if (progressDialog != null)
					progressDialog.SubMaximum = pointCount;

				foreach (Poly3Ex poly3Ex in poly3ExList)
				{
					foreach (Poly3 poly3 in poly3Ex.Contours)
					{
						// Each contour becomes its own face with a single outer bound, and no
						// contour is treated as a hole.
						IfcFace ifcFace = model.Instances.New<IfcFace>();
						IfcPolyLoop ifcPolyLoop = model.Instances.New<IfcPolyLoop>();

						// Coordinates are rounded before lookup, so corners that differ only
						// beyond the rounding become one dictionary key.
						foreach (Vector3 vector3 in Rounder.GetRoundedVector3List(poly3.Points))
						{
							IfcCartesianPoint ifcCartesianPoint;
							// For two triangles sharing an edge, the six corners give four
							// distinct keys, so only four points are created and the shared edge
							// uses the same two entities in both loops.
							if (!points.TryGetValue(vector3, out ifcCartesianPoint))
							{
								ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
								ifcCartesianPoint.X = vector3.x;
								ifcCartesianPoint.Y = vector3.y;
								ifcCartesianPoint.Z = vector3.z;
								ifcPolyLoop.Polygon.Add(ifcCartesianPoint);

								// A point is added to the cache before the commit; if validation
								// later fails, it is taken out of the cache again below.
								points.Add(vector3, ifcCartesianPoint);
								newPoints.Add(vector3);
							}
							else
							{
								ifcPolyLoop.Polygon.Add(points[vector3]);
							}

							if (progressDialog != null)
								progressDialog.UpdateProgress();
						}

						IfcFaceOuterBound ifcFaceOuterBound = model.Instances.New<IfcFaceOuterBound>();
						ifcFaceOuterBound.Bound = ifcPolyLoop;
						ifcFace.Bounds.Add(ifcFaceOuterBound);

						ifcClosedShell.CfsFaces.Add(ifcFace);
					}
				}

				// Hides the sub bar again once all points are done, leaving only the overall bar.
				if (progressDialog != null)
					progressDialog.ShowBothBars = false;

				IfcShapeRepresentation ifcShapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
				ifcShapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();
				ifcShapeRepresentation.RepresentationType = "Brep";
				ifcShapeRepresentation.RepresentationIdentifier = "Body";
				ifcShapeRepresentation.Items.Add(ifcFacetedBrep);

				IfcProductDefinitionShape ifcProductDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
				ifcProductDefinitionShape.Representations.Add(ifcShapeRepresentation);
				ifcBuildingElementProxy.Representation = ifcProductDefinitionShape;

				IfcLocalPlacement ifcLocalPlacement = model.Instances.New<IfcLocalPlacement>();
				IfcAxis2Placement3D ifcAxis2Placement3D = model.Instances.New<IfcAxis2Placement3D>();

				IfcCartesianPoint ifcPlacementPoint = model.Instances.New<IfcCartesianPoint>();
				Vector3 origin = Rounder.GetRoundedVector3(baseSurface.Transformation.Matrix.Origin);
				ifcPlacementPoint.SetXYZ(origin.x, origin.y, origin.z);
				ifcAxis2Placement3D.Location = ifcPlacementPoint;

				ifcAxis2Placement3D.RefDirection = model.Instances.New<IfcDirection>();
				ifcAxis2Placement3D.RefDirection.SetXYZ(1, 0, 0);
				ifcAxis2Placement3D.Axis = model.Instances.New<IfcDirection>();
				ifcAxis2Placement3D.Axis.SetXYZ(0, 0, 1);
				ifcLocalPlacement.RelativePlacement = ifcAxis2Placement3D;
				ifcBuildingElementProxy.ObjectPlacement = ifcLocalPlacement;

				// Only a model whose modified entities give zero validation errors is committed.
				// The proxy is then placed at the rounded origin of the surface's transformation.
				if (model.Validate(txn.Modified(), Console.Out) == 0)
				{
					txn.Commit();
					return ifcBuildingElementProxy;
				}
			}

			// Without this cleanup, the cache would keep points whose entities were never
			// committed, and later surfaces could reference them.
			newPoints.ForEach(vector3 => points.Remove(vector3));
			return null;
		}
	}
}
