/*
 * Builds an IFC opening element that cuts a door or window hole into a wall, with all new
 * instances created inside one model transaction. The opening sits at the element's bounds centre
 * in plan and at its lowest point in height. It is turned about the vertical to the element's own
 * X axis. Its shape is a rectangle of opening width by wall thickness, extruded upward by the
 * opening height. Only if inverse validation reports no errors is it tied to the wall by a voids
 * relationship, the transaction committed and the opening returned; otherwise the caller gets
 * null.
 */
using System;
using Cad.CyAEC;
using Cad.CyAEC.Elements;
using Cad.PlugIns.IfcExport.Helper;
using Cad.CyVisu.Public;
using Cad.CyCore;
using Cad.CyMath;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.IO;
using Xbim.XbimExtensions;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometricModelResource;

namespace Cad.PlugIns.IfcExport.Buildings
{
    /// <summary>
    /// Has only static members, so no state is kept between calls.
    /// </summary>
    class OpeningBuilder
    {
                /*************************************************/
                /***** Opening for door or window *****************/
                /*************************************************/

        public static IfcOpeningElement BuildWallOpening(XbimModel model, BaseOpening aecElement,
            BaseWall baseWall, IfcBuildingStorey ifcBuildingStorey, IfcWallStandardCase ifcWallStandardCase)
        {
            // Create IfcOpening in parent
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Opening"))
            {
                // Every instance is made inside the transaction so that txn.Modified() hands all
                // of them to the validation step below.
                IfcOpeningElement ifcOpeningElement = model.Instances.New<IfcOpeningElement>();
                ifcOpeningElement.Name = Resources.Strings.strOpening;
                ifcOpeningElement.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcOpeningElement.OwnerHistory.OwningApplication = model.DefaultOwningApplication;
                ifcOpeningElement.ObjectType = "Opening";
                                
                // object placement
                IfcLocalPlacement ifcLocalPlacement = model.Instances.New<IfcLocalPlacement>();
                IfcAxis2Placement3D placement = model.Instances.New<IfcAxis2Placement3D>();
                IfcCartesianPoint cartesianPoint = model.Instances.New<IfcCartesianPoint>();

                // The sphere centre gives the middle of the element's footprint, while BoxMin.z
                // gives its bottom. For example, a window whose bounds run from z 0.9 to 2.1 is
                // placed at Z 0.9 and extruded upward from there.
                IBounds boundingBox = aecElement.GetBounds();
                cartesianPoint.X = Rounder.GetRoundedDouble(boundingBox.SphereCenter.x);
                cartesianPoint.Y = Rounder.GetRoundedDouble(boundingBox.SphereCenter.y);
                cartesianPoint.Z = Rounder.GetRoundedDouble(boundingBox.BoxMin.z); // Z points to floor level

                placement.Location = cartesianPoint;
                placement.Axis = model.Instances.New<IfcDirection>();
                // Axis is fixed to world up, so only RefDirection carries the element's rotation,
                // and that rotation can only be about the vertical.
                placement.Axis.SetXYZ(0.0, 0.0, 1.0);
                placement.RefDirection = model.Instances.New<IfcDirection>();
                Cad.CyMath.Matrix4 mat4 = aecElement.Transformation.Matrix;
                // The element's local X axis becomes the placement's X axis, which is the axis the
                // profile width is laid along below.
                placement.RefDirection.SetXYZ(mat4.XAxis.x, mat4.XAxis.y, mat4.XAxis.z);

                ifcLocalPlacement.RelativePlacement = placement;
                ifcOpeningElement.ObjectPlacement = ifcLocalPlacement;

                // shape representation

                IfcShapeRepresentation ifcShapeRepresentation = model.Instances.New<IfcShapeRepresentation>();
                ifcShapeRepresentation.RepresentationIdentifier = "Body";
                ifcShapeRepresentation.RepresentationType = "SweptSolid";
                ifcShapeRepresentation.ContextOfItems = model.IfcProject.ModelContext();

                // model as a swept solid
                IfcExtrudedAreaSolid body = model.Instances.New<IfcExtrudedAreaSolid>();
                // The extrusion runs along +Z of the placement, so OpeningHeight is measured
                // upward from the bottom point set above.
                body.Depth = aecElement.OpeningHeight;
                body.ExtrudedDirection = model.Instances.New<IfcDirection>();
                body.ExtrudedDirection.SetXYZ(0.0, 0.0, 1.0);
                IfcAxis2Placement3D placementBody = model.Instances.New<IfcAxis2Placement3D>();
                IfcCartesianPoint cartesianPointBody = model.Instances.New<IfcCartesianPoint>();
                // This placement sits at the origin with standard axes, so the solid lies exactly
                // in the object placement.
                cartesianPointBody.X = 0;
                cartesianPointBody.Y = 0;
                cartesianPointBody.Z = 0;
                placementBody.Location = cartesianPointBody;
                placementBody.Axis = model.Instances.New<IfcDirection>();
                placementBody.Axis.SetXYZ(0.0, 0.0, 1.0);
                placementBody.RefDirection = model.Instances.New<IfcDirection>();
                placementBody.RefDirection.SetXYZ(1.0, 0.0, 0.0);
                body.Position = placementBody;
                // An IFC rectangle profile is centred on its position. With width 1.0 and
                // thickness 0.3 it spans x from -0.5 to 0.5 and y from -0.15 to 0.15 around the
                // placement point.
                IfcRectangleProfileDef profile = model.Instances.New<IfcRectangleProfileDef>();
                profile.XDim = aecElement.OpeningWidth;
                profile.YDim = baseWall.Thickness;
                IfcAxis2Placement2D placementRef = model.Instances.New<IfcAxis2Placement2D>();
                placementRef.RefDirection = model.Instances.New<IfcDirection>();
                placementRef.RefDirection.X = 1.0;
                placementRef.RefDirection.Y = 0.0;
                profile.Position = placementRef;

                IfcCartesianPoint cartesianPointRef = model.Instances.New<IfcCartesianPoint>();
                cartesianPointRef.X = 0.0;
                cartesianPointRef.Y = 0.0;
                // A zero location keeps the rectangle centred on the body origin, which is the
                // element's bounds centre.
                placementRef.Location = cartesianPointRef;
                body.SweptArea = profile;
                // AREA marks the profile as a filled region, which is what an extruded solid
                // needs.
                body.SweptArea.ProfileType = IfcProfileTypeEnum.AREA;

                ifcShapeRepresentation.Items.Add(body);

                //now place the body into its definition container
                IfcProductDefinitionShape productDefinitionShape = model.Instances.New<IfcProductDefinitionShape>();
                productDefinitionShape.Representations.Add(ifcShapeRepresentation);
                ifcOpeningElement.Representation = productDefinitionShape;

                // Validate
                if (model.Validate(txn.Modified(), Console.Out, ValidationFlags.Inverses) == 0)
                {
                    // Connect opening to building element
                    IfcRelVoidsElement ifcRelVoidsElement = model.Instances.New<IfcRelVoidsElement>();
                    // The voids link is only made once validation has passed, so the wall only
                    // gets openings that produced no errors. The link itself is created after
                    // validation and is not checked.
                    ifcRelVoidsElement.RelatingBuildingElement = ifcWallStandardCase;
                    ifcRelVoidsElement.RelatedOpeningElement = ifcOpeningElement;

                    // This is the only commit in the method; on the failure path the transaction
                    // is disposed without one.
                    txn.Commit();

                    return ifcOpeningElement;
                }
            }

            // This is reached when validation reports any error, so callers must handle a null
            // opening.
            return null;
        }


    }
}
