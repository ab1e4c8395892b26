/*
 * Exports column-like supports to an IFC model as extruded solids with a common property set. For
 * each support, BuildSupports makes three separate transactions in a fixed order. First,
 * CreateSupport builds the column geometry and placement. Second, CreateSupportProperties attaches
 * Reference and IsExternal values. Third, the column's first shape representation is put on the
 * given presentation layer and the column is added to the storey. A column whose geometry fails
 * validation is returned as null, so it gets neither properties nor a place in the storey.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Cad.CyCore;
using Cad.CyCore.Collections;
using Cad.CyGUI;
using Cad.CyAEC;
using Cad.CyAEC.Model;
using Cad.CyAEC.Elements;
using Cad.CyMath;
using Cad.CyUtil;
using Xbim.IO;
using Xbim.XbimExtensions;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.UtilityResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.PropertyResource;

using Cad.PlugIns.IfcExport.Helper;
using Cad.PlugIns.IfcExport.Resources;

namespace Cad.PlugIns.IfcExport.Elements
{
	public static class Support
	{
		/// <summary>
		/// Does nothing for an empty list; otherwise shows a progress dialog for the whole loop and
		/// closes it at the end.
		/// </summary>
		public static void BuildSupports(XbimModel model, BaseObjectCollList supports, IfcBuildingStorey ifcBuildingStorey, BaseObjectCollList rooms, IfcPresentationLayerAssignment presentationLayerAssignment)
		{
			if (supports.Count > 0)
			{
				CyProgressDialog progressDialog = new CyProgressDialog();
				// The maximum counts every item in the list, while the loop only visits
				// BaseSupport items, so with other items present the bar may not reach its end.
				progressDialog.OverallMaximum = supports.Count;
				progressDialog.OverallText	 = Strings.strSupports;
				progressDialog.OverallValue	= 0;
				progressDialog.ShowBothBars	= false;
				progressDialog.Show();
				
				foreach (BaseSupport baseSupport in supports.OfType<BaseSupport>())
				{
					// Geometry comes first because the property set and the layer assignment both
					// need a column that passed validation.
					IfcColumn ifcColumn = CreateSupport(model, baseSupport);

					progressDialog.OverallText = baseSupport.ItemDescription;
					progressDialog.UpdateOverallProgress(true);
					
					if (ifcColumn != null)
					{
						// Runs in its own transaction, so a property set that fails validation
						// does not stop the column from being added to the layer and storey below.
						CreateSupportProperties(model, ifcColumn, baseSupport, rooms);

						// The layer takes the column's first shape representation, which is the
						// single "Body" representation built in CreateSupport.
						using (XbimReadWriteTransaction txn = model.BeginTransaction("Add Column"))
						{
							presentationLayerAssignment.AssignedItems.Add(ifcColumn.GetFirstShapeRepresentation());
							ifcBuildingStorey.AddElement(ifcColumn);

							txn.Commit();
						}
					}
				}

				progressDialog.Close();
				progressDialog = null;
			}
		}

		/// <summary>
		/// Builds the column in one transaction and returns it only if validating every modified
		/// entity reports zero errors; otherwise the transaction is left without a commit and null
		/// is returned.
		/// </summary>
		private static IfcColumn CreateSupport(XbimModel model, BaseSupport baseSupport)
		{
			using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Support"))
			{
				IfcColumn ifcColumn = model.Instances.New<IfcColumn>();
				ifcColumn.Name = baseSupport.ItemDescription;
				ifcColumn.OwnerHistory.OwningUser = model.DefaultOwningUser;
				ifcColumn.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

				IfcExtrudedAreaSolid ifcExtrudedAreaSolid = model.Instances.New<IfcExtrudedAreaSolid>();
				// The profile is swept from its local origin up the +Z axis by the support height,
				// so the column grows upward from its placement point.
				ifcExtrudedAreaSolid.Depth = baseSupport.Height;
				ifcExtrudedAreaSolid.ExtrudedDirection = model.Instances.New<IfcDirection>();
				ifcExtrudedAreaSolid.ExtrudedDirection.SetXYZ(0, 0, 1); 

				IfcCartesianPoint ifcProfileCenter = model.Instances.New<IfcCartesianPoint>();
				ifcProfileCenter.SetXY(0, 0);

				// Rectangular supports use Width along X and Depth along Y. Elliptical supports
				// are exported as circles whose radius is half the Width, with Depth not used; for
				// example a Width of 0.4 gives radius 0.2.
				if (baseSupport.SupportProps.SupportType == Cad.CyAEC.Elements.Support.SupportType.Rectangular)
				{
					IfcRectangleProfileDef ifcRectangleProfileDef = model.Instances.New<IfcRectangleProfileDef>();
					ifcRectangleProfileDef.ProfileType = IfcProfileTypeEnum.AREA;
					ifcRectangleProfileDef.YDim = baseSupport.Depth;
					ifcRectangleProfileDef.XDim = baseSupport.Width;
					ifcRectangleProfileDef.Position = model.Instances.New<IfcAxis2Placement2D>();
					ifcRectangleProfileDef.Position.Location = ifcProfileCenter;
					ifcExtrudedAreaSolid.SweptArea = ifcRectangleProfileDef;
				}
				else if (baseSupport.SupportProps.SupportType == Cad.CyAEC.Elements.Support.SupportType.Elliptical)
				{
					IfcCircleProfileDef ifcCircleProfileDef = model.Instances.New<IfcCircleProfileDef>();
					ifcCircleProfileDef.Radius = baseSupport.Width / 2;
					ifcCircleProfileDef.ProfileType = IfcProfileTypeEnum.AREA;
					ifcCircleProfileDef.Position = model.Instances.New<IfcAxis2Placement2D>();
					ifcCircleProfileDef.Position.Location = ifcProfileCenter;
					ifcExtrudedAreaSolid.SweptArea = ifcCircleProfileDef;
				}

				// Keeps the solid at the origin of the column's own placement, so all positioning
				// comes from the local placement below.
				IfcCartesianPoint ifcSolidLocation = model.Instances.New<IfcCartesianPoint>();
				ifcSolidLocation.SetXYZ(0, 0, 0);
				ifcExtrudedAreaSolid.Position = model.Instances.New<IfcAxis2Placement3D>();
				ifcExtrudedAreaSolid.Position.Location = ifcSolidLocation;

				IfcShapeRepresentation ifcShapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
				ifcShapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();
				ifcShapeRepresentation.RepresentationType = "SweptSolid";
				ifcShapeRepresentation.RepresentationIdentifier = "Body";
				ifcShapeRepresentation.Items.Add(ifcExtrudedAreaSolid);

				IfcProductDefinitionShape ifcProductDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
				ifcProductDefinitionShape.Representations.Add(ifcShapeRepresentation);
				ifcColumn.Representation = ifcProductDefinitionShape;

				IfcLocalPlacement ifcLocalPlacement = model.Instances.New<IfcLocalPlacement>();
				IfcAxis2Placement3D ifcAxis2Placement3D = model.Instances.New<IfcAxis2Placement3D>();

				IfcCartesianPoint ifcCartesianPoint = model.Instances.New<IfcCartesianPoint>();
				// Only the origin of the support's transformation is used, rounded through
				// Rounder.
				Vector3 origin = Rounder.GetRoundedVector3(baseSupport.Transformation.Matrix.Origin);
				ifcCartesianPoint.SetXYZ(origin.x, origin.y, origin.z);
				ifcAxis2Placement3D.Location = ifcCartesianPoint;

				// The placement axes are fixed to world X and Z, so any rotation in the support's
				// transformation is not passed on.
				ifcAxis2Placement3D.RefDirection = model.Instances.New<IfcDirection>();
				ifcAxis2Placement3D.RefDirection.SetXYZ(1, 0, 0);
				ifcAxis2Placement3D.Axis = model.Instances.New<IfcDirection>();
				ifcAxis2Placement3D.Axis.SetXYZ(0, 0, 1);
				ifcLocalPlacement.RelativePlacement = ifcAxis2Placement3D;
				ifcColumn.ObjectPlacement = ifcLocalPlacement;

				if (model.Validate(txn.Modified(), Console.Out) == 0)
				{
					txn.Commit();
					return ifcColumn;
				}
			}

			// Reached only when validation failed and the transaction was not committed.
			return null;
		}

		// Column properties
		private static void CreateSupportProperties(XbimModel model, IfcColumn column, BaseSupport baseSupport, BaseObjectCollList rooms)
		{
			// Wraps the property creation in its own transaction and commits it only when
			// validation reports zero errors, using the project's owner history for the new
			// entities.
			using (XbimReadWriteTransaction txn = model.BeginTransaction("Create SupportProperties"))
			{
				CreateSupportProperties(model, column, model.IfcProject.OwnerHistory, baseSupport, rooms);

				if (model.Validate(txn.Modified(), Console.Out) == 0)
				{
					txn.Commit();
				}
			}
		}

		/// <summary>
		/// Builds two single values and puts them in a Pset_ColumnCommon property set, then links
		/// that set to the column through an IfcRelDefinesByProperties. The caller must already
		/// have a transaction open.
		/// </summary>
		private static void CreateSupportProperties(XbimModel model, IfcColumn column, IfcOwnerHistory ifcOwnerHistory, BaseSupport baseSupport, BaseObjectCollList rooms)
		{
			IfcPropertySingleValue referenceValue = model.Instances.New<IfcPropertySingleValue>(psv =>
			{
				psv.Name = "Reference";
				// Stores the support's object GUID as text, so the exported column can be traced
				// back to its source object.
				psv.NominalValue = new IfcIdentifier(baseSupport.ObjectGuid.ToString());
			});

			IfcPropertySingleValue externalValue = model.Instances.New<IfcPropertySingleValue>(psv =>
			{
				psv.Name = "IsExternal";

				// A support counts as external when no room floor contour contains its origin
				// projected to 2D. With no rooms at all, All returns true, so the column is marked
				// external.
				bool isExternal = rooms.OfType<BRoom>().All(r => !r.Floor.Contour.IsPointInside(new Vector2(baseSupport.Transformation.Matrix.Origin)));
				psv.NominalValue = new IfcBoolean(isExternal);
			});

			IfcPropertySet ifcPropertySet = model.Instances.New<IfcPropertySet>(ps =>
			{
				ps.OwnerHistory = ifcOwnerHistory;
				ps.Name = "Pset_ColumnCommon";
				ps.Description = "Property Set";
				ps.HasProperties.Add(referenceValue);
				ps.HasProperties.Add(externalValue);
			});

			// The relationship is not kept in a variable; creating it in the model is enough to
			// associate the set with the column.
			model.Instances.New<IfcRelDefinesByProperties>(r => 
			{
				r.OwnerHistory = ifcOwnerHistory;
				r.Name = "Property Association";
				r.Description = "PropertySet associated to column";
				r.RelatedObjects.Add(column);
				r.RelatingPropertyDefinition = ifcPropertySet;
			});
		}
	}
}
