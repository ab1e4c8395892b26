using Cad.CyAEC;
using Cad.CyCore;
using Cad.CyGUI.Base;
using System;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.IO;
using Xbim.XbimExtensions;
using Xbim.Ifc2x3.Extensions;

namespace Cad.PlugIns.IfcExport.Elements
{
    /// <summary> Grundstück </summary>
    public class Site
    {
        /// <summary>Grundstück erstellen Grundstück in einem Standort</summary>
        public static IfcSite CreateSite(XbimModel model, string name)
        {
            // The site is created in its own transaction. It is committed and returned only if
            // validation of the changed instances reports no errors; otherwise it returns null.
            using (var txn = model.BeginTransaction("Create Site"))
            {
                var ifcSite = model.Instances.New<IfcSite>();
                ifcSite.Name = name;
                // OwnerHistory is a mandatory field and must be assigned
                ifcSite.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcSite.OwnerHistory.OwningApplication = model.DefaultOwningApplication;
                ifcSite.CompositionType = IfcElementCompositionEnum.ELEMENT;
                // The cast throws if the active document is not a CyDialogObject.
                CyDialogObject doc = (CyDialogObject)Application.ActiveDocument;
          

                // Zugriff auf CalroTor ProjectSiteAdressData data
                ProjectSiteAdressData projectSiteAdressData = doc.DataObjects.GetTypedObject(typeof(ProjectSiteAdressData)) as ProjectSiteAdressData;
                // Without address data the site is exported with no reference latitude or
                // longitude.
                if (projectSiteAdressData != null)
                {
                    // The values are passed straight to the compound angle measure, so they must
                    // already be in the degree, minute and second component form it expects.
                    ifcSite.RefLatitude = (new Xbim.Ifc2x3.MeasureResource.IfcCompoundPlaneAngleMeasure(projectSiteAdressData.Latitude));
                    ifcSite.RefLongitude = (new Xbim.Ifc2x3.MeasureResource.IfcCompoundPlaneAngleMeasure(projectSiteAdressData.Longitude));
                }
               
                // Never set IfcProject directly, it belongs to the model and is accessed with the IfcProject property of the model.
                // We add the site to the model
                model.IfcProject.AddSite(ifcSite);

                if (model.Validate(txn.Modified(), Console.Out) == 0)
                {
                    txn.Commit();
                    return ifcSite;
                }

            }
            return null;
        }

    }
}
