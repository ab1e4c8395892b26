/*
 * Creates one IfcBuilding per given name inside a single transaction. Each building is placed at
 * the origin, gets the active document's site address and is aggregated under the site. The
 * transaction commits only if validation of the modified entities reports no errors; otherwise
 * none of the buildings is kept.
 */
using System;
using Cad.CyAEC;
using Cad.CyAEC.Model;
using Cad.CyCore;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.IO;
using System.Collections.Generic;
using Xbim.Ifc2x3.ActorResource;

namespace Cad.PlugIns.IfcExport.Elements
{
    public class Building
    {
        public static void CreateBuildings(XbimModel model, IfcSite ifcSite, List<string> buildingNames)
        {
            using (var txn = model.BeginTransaction("Create Buildings"))
            {
                var buildings = new List<IfcBuilding>();
                // Each name yields a separate building, so duplicate names produce duplicate
                // buildings.
                foreach (var buildingName in buildingNames)
                {
                    #region Building

                    var ifcBuilding = model.Instances.New<IfcBuilding>();
                    ifcBuilding.Name = buildingName;

                    ifcBuilding.OwnerHistory.OwningUser = model.DefaultOwningUser;
                    ifcBuilding.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                    ifcBuilding.CompositionType = IfcElementCompositionEnum.ELEMENT;

                    // Gives the building a local placement at 0,0,0, creating the 3D axis
                    // placement first when none is present.
                    ifcBuilding.ObjectPlacement = model.Instances.New<IfcLocalPlacement>();
                    var localPlacement = ifcBuilding.ObjectPlacement as IfcLocalPlacement;
                    if (localPlacement.RelativePlacement == null)
                    {
                        localPlacement.RelativePlacement = model.Instances.New<IfcAxis2Placement3D>();
                    }
                    (localPlacement.RelativePlacement as IfcAxis2Placement3D).SetNewLocation(0.0, 0.0, 0.0);

                    //Gesamte Adressenzeile wird nicht ausgewertet vom Link2BIM -> Einzelinformationen direkt in die Adresse einfügen

                    var adress =
                        Application.ActiveDocument.DataObjects.GetTypedObject(typeof (ProjectSiteAdressData)) as
                            ProjectSiteAdressData;
                    // The same address data object is read for every building, so all buildings
                    // share identical address values; without that data object no address is
                    // created.
                    if (adress != null)
                    {
                        ifcBuilding.BuildingAddress = model.Instances.New<IfcPostalAddress>();
                        ifcBuilding.BuildingAddress.Purpose = IfcAddressType.HOME;

                        if (!string.IsNullOrEmpty(adress.Street1))
                        {
                            ifcBuilding.BuildingAddress.SetAddressLines(new[] { adress.Street1 });
                        }

                        // Street2 is appended after Street1 when both are set. If Street1 is
                        // empty, Street2 becomes the only line: Street1 empty and Street2 set
                        // yield a single line holding Street2.
                        if (!string.IsNullOrEmpty(adress.Street2))
                        {
                            if (ifcBuilding.BuildingAddress.AddressLines != null)
                            {
                                ifcBuilding.BuildingAddress.AddressLines.Add(adress.Street2);
                            }
                            else
                            {
                                ifcBuilding.BuildingAddress.SetAddressLines(new[] { adress.Street2 });
                            }
                        }
                        // These fields are assigned as they are, without the empty-string checks
                        // used for the street lines.
                        ifcBuilding.BuildingAddress.PostalCode = adress.PostalCode;
                        ifcBuilding.BuildingAddress.Town = adress.Town;
                        ifcBuilding.BuildingAddress.Country = adress.CountryCode;
                    }


                    buildings.Add(ifcBuilding);

                    #endregion
                }

                // With no names there is nothing to aggregate, so no relation is created.
                if (buildings.Count > 0)
                {
                    #region IfcRelAggregates

                    // One relation holds all buildings as parts of the site.
                    var ifcRelAggregates = ifcSite.ModelOf.Instances.New<IfcRelAggregates>();
                    ifcRelAggregates.RelatingObject = ifcSite;

                    foreach (var building in buildings)
                    {
                        ifcRelAggregates.RelatedObjects.Add(building);
                    }

                    #endregion
                }

                // A validation failure leaves everything created above uncommitted.
                if (model.Validate(txn.Modified(), Console.Out) == 0)
                {
                    txn.Commit();
                }
            }
        }
    }
}
