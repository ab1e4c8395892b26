/*
 * Exports bearers into an IFC model as extruded beams. BuildBearers walks the collection behind a
 * progress dialog. For each BaseBearer, CreateBearer builds an IfcBeam whose body is the bearer's
 * top-view outline extruded upward by its height, and CreateBearerValues then attaches a
 * Pset_BeamCommon property set. Each step runs in its own transaction, which commits only when
 * validation of the modified entities reports no errors. Only a beam that passes its geometry step
 * is added to the presentation layer and the given storey.
 */
using System;
using System.Windows.Forms;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Model;
using Cad.CyCore.Collections;
using Cad.CyGUI;
using Cad.CyMath.Collections;
using Cad.PlugIns.IfcExport.Helper;
using Cad.PlugIns.IfcExport.Resources;
using System.Linq;
using Xbim.Ifc2x3.ActorResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.PropertyResource;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.IO;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.UtilityResource;
using Xbim.Ifc2x3.Extensions;
using Cad.CyMath;

namespace Cad.PlugIns.IfcExport.Elements
{
    public static class Bearer
    {
        public static void BuildBearers(XbimModel model, BaseObjectCollList bearers, IfcBuildingStorey ifcBuildingStorey,
            BaseObjectCollList rooms, IfcPresentationLayerAssignment presentationLayerAssignment)
        {
            // With an empty collection no dialog is shown and nothing is created.
            if (bearers.Count > 0)
            {
                var progressDialog = new CyProgressDialog();
                progressDialog.OverallMaximum = bearers.Count;
                progressDialog.OverallText = Strings.strBearers;
                progressDialog.OverallValue = 0;
                progressDialog.ShowBothBars = false;
                progressDialog.Show();

                // Items that are not BaseBearer are skipped by OfType.
                foreach (var baseBearer in bearers.OfType<BaseBearer>())
                {
                    var ifcBeam = CreateBearer(model, baseBearer);

                    progressDialog.OverallText = baseBearer.ItemDescription;
                    // Progress advances before the null check, so bearers whose geometry failed
                    // validation still move the bar.
                    progressDialog.UpdateOverallProgress(true);

                    // A null result means the geometry transaction was not committed; such a
                    // bearer gets no properties, layer entry or storey containment.
                    if (ifcBeam == null) continue;

                    CreateBearerValues(model, ifcBeam, baseBearer, rooms);

                    using (var txn = model.BeginTransaction("Add Bearer"))
                    {
                        // The layer receives the first shape representation, which is the Body
                        // solid built in CreateBearer.
                        presentationLayerAssignment.AssignedItems
                            .Add(ifcBeam.GetFirstShapeRepresentation());

                        ifcBuildingStorey.AddElement(ifcBeam);

                        txn.Commit();
                    }
                }

                progressDialog.Close();
                progressDialog = null;
            }
        }
		
		/// <summary>
		/// Builds the beam body from the rounded top-view points as a closed polyline profile,
		/// extrudes it by the bearer height along +Z, and places it at the bearer's rounded origin
		/// elevation. Returns null without committing when validation reports errors.
		/// </summary>
		private static IfcBeam CreateBearer(XbimModel xbimModel, BaseBearer baseBearer)
        {
            using (var txn = xbimModel.BeginTransaction("Create Bearer"))
            {
                var ifcBeam = xbimModel.Instances.New<IfcBeam>();
                ifcBeam.Name = baseBearer.ItemDescription;
                
                ifcBeam.OwnerHistory.OwningUser = xbimModel.DefaultOwningUser;
                ifcBeam.OwnerHistory.OwningApplication = xbimModel.DefaultOwningApplication;

                var arbitraryClosedProfileDef = xbimModel.Instances.New<IfcArbitraryClosedProfileDef>();
                arbitraryClosedProfileDef.ProfileType = IfcProfileTypeEnum.AREA;

                var bearerPolyline = xbimModel.Instances.New<IfcPolyline>();

                //points of polyline

                var roundedTopViewEdgesIntersectedPoints =
                    Rounder.GetRoundedVector2List(baseBearer.TopViewEdgesIntersected.Points.Copy());

                // The points are used directly as plan X/Y coordinates, which is why the placement
                // below carries only the elevation.
                foreach (var tpve in roundedTopViewEdgesIntersectedPoints)
                {
                    var cartesianPoint = xbimModel.Instances.New<IfcCartesianPoint>();
                    cartesianPoint.SetXY(tpve.x, tpve.y);
                    bearerPolyline.Points.Add(cartesianPoint);
                }
                var lastCartesianPoint = xbimModel.Instances.New<IfcCartesianPoint>();

                // Repeating the first point closes the polyline, as a closed profile needs;
                // because this reads element 0, the outline must hold at least one point.
                lastCartesianPoint.SetXY(roundedTopViewEdgesIntersectedPoints[0].x, roundedTopViewEdgesIntersectedPoints[0].y);
                bearerPolyline.Points.Add(lastCartesianPoint);

                arbitraryClosedProfileDef.OuterCurve = bearerPolyline;

                var extrudedAreaSolid = xbimModel.Instances.New<IfcExtrudedAreaSolid>();
                // The solid runs from the profile plane upward by Height, so a height of 0.3 spans
                // z to z + 0.3 in placement coordinates.
                extrudedAreaSolid.Depth = baseBearer.Height;
                extrudedAreaSolid.SweptArea = arbitraryClosedProfileDef;

                extrudedAreaSolid.ExtrudedDirection = xbimModel.Instances.New<IfcDirection>();
                extrudedAreaSolid.ExtrudedDirection.SetXYZ(0.0, 0.0, 1.0);

                var cartesianOrigin = xbimModel.Instances.New<IfcCartesianPoint>();
                cartesianOrigin.SetXYZ(0.0, 0.0, 0.0);

                extrudedAreaSolid.Position = xbimModel.Instances.New<IfcAxis2Placement3D>();
                extrudedAreaSolid.Position.Location = cartesianOrigin;


                var ifcShapeRepresentation = xbimModel.Instances.New<IfcShapeRepresentation>();
                // Ties the body to the project's model geometric context.
                ifcShapeRepresentation.ContextOfItems = xbimModel.IfcProject.ModelContext();
                ifcShapeRepresentation.RepresentationType = "SweptSolid";
                ifcShapeRepresentation.RepresentationIdentifier = "Body";
                ifcShapeRepresentation.Items.Add(extrudedAreaSolid);

                var ifcProductDefinitionShape = xbimModel.Instances.New<IfcProductDefinitionShape>();
                ifcProductDefinitionShape.Representations.Add(ifcShapeRepresentation);

                ifcBeam.Representation = ifcProductDefinitionShape;

                var ifcLocalPlacement = xbimModel.Instances.New<IfcLocalPlacement>();
                var ifcAxis2Placement3D = xbimModel.Instances.New<IfcAxis2Placement3D>();

                var cartesianPoint3D = xbimModel.Instances.New<IfcCartesianPoint>();
                var origin = baseBearer.Transformation.Matrix.Origin;
                cartesianPoint3D.SetXYZ(0.0, 0.0, Rounder.GetRoundedDouble(origin.z));
                    //Wert rund um 0.0 übernehmen, da BearerTransformationsmatrix nicht immer exakt übereinstimmt.

                ifcAxis2Placement3D.Location = cartesianPoint3D;
                // RefDirection +X and Axis +Z keep the placement unrotated, so the profile's plan
                // coordinates map unchanged.
                ifcAxis2Placement3D.RefDirection = xbimModel.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.RefDirection.SetXYZ(1.0, 0.0, 0.0);
                ifcAxis2Placement3D.Axis = xbimModel.Instances.New<IfcDirection>();
                ifcAxis2Placement3D.Axis.SetXYZ(0.0, 0.0, 1.0);

                ifcLocalPlacement.RelativePlacement = ifcAxis2Placement3D;
                ifcBeam.ObjectPlacement = ifcLocalPlacement;
                    
                // Validate checks only this transaction's modified entities and writes findings to
                // the console; any non-zero count skips the commit and falls through to return
                // null.
                if (xbimModel.Validate(txn.Modified(), Console.Out) == 0)
                {
                    txn.Commit();
                    return ifcBeam;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the property creation in its own transaction with the project's owner history and
        /// commits only on clean validation; the beam keeps its geometry either way.
        /// </summary>
        private static void CreateBearerValues(XbimModel xbimModel, IfcBeam ifcBeam, BaseBearer baseBearer,
            BaseObjectCollList rooms)
        {
            using (var txn = xbimModel.BeginTransaction("Create Column"))
            {
                CreateBearerValues(xbimModel, ifcBeam, xbimModel.IfcProject.OwnerHistory, baseBearer, rooms);

                if (xbimModel.Validate(txn.Modified(), Console.Out) == 0)
                {
                    txn.Commit();
                }
            }
        }

        /// <summary>
        /// Creates two properties, groups them in a property set and links that set to the beam
        /// through an IfcRelDefinesByProperties.
        /// </summary>
        private static void CreateBearerValues(XbimModel model, IfcBeam beam, IfcOwnerHistory ifcOwnerHistory, BaseBearer baseBearer,
            BaseObjectCollList rooms)
        {
            //ReferenceValue

            var referenceValue = model.Instances.New<IfcPropertySingleValue>(p =>
            {
                p.Name = "Reference";
                // The reference value is the bearer's ObjectGuid in string form.
                p.NominalValue = new IfcIdentifier(baseBearer.ObjectGuid.ToString());
            });

            //ExternalValue

            var externalValue = model.Instances.New<IfcPropertySingleValue>(p =>
            {
                // A bearer is external only if no room floor contour contains any point of its
                // inner polygon. With no BRoom in rooms, All returns true and the bearer is
                // external. One room whose floor encloses a bearer point gives false.
                bool external = rooms.OfType<BRoom>().All(r => !r.Floor.Contour.IsAnyPointInside(baseBearer.InnerPoly));

                p.Name = "IsExternal";
                p.NominalValue = new IfcBoolean(external);
            });

            var ifcPropertyPackage = model.Instances.New<IfcPropertySet>(p =>
            {
                p.OwnerHistory = ifcOwnerHistory;
                p.Name = "Pset_BeamCommon";
                p.Description = "Property Set";

                p.HasProperties.Add(referenceValue);
                p.HasProperties.Add(externalValue);
            });

            model.Instances.New<IfcRelDefinesByProperties>(r =>
            {
                r.OwnerHistory = ifcOwnerHistory;
                r.Name = "Property Association";
                r.Description = "PropertySet associated to beam";
                r.RelatedObjects.Add(beam);
                r.RelatingPropertyDefinition = ifcPropertyPackage;
            });
        }
    }
}
