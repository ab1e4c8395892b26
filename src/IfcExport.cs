namespace Cad.PlugIns.IfcExport
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using PlugIns.IfcExport.Resources;
    using CyCore;
    using CyCore.Licensing;
    using CyCore.PlugIn;
    using CyCore.V2D;
    using CyGUI;
    using CyUtil.IO;
    using CyCore.Collections;
    using Application = CyCore.Application;

    /// <summary>
    /// C#-file containing the IfcExport plug-in.
    /// </summary>
    public class IfcExport : IPlugIn, ILicenseComponent
    {
        /// <summary>
        /// This value is returned as ApplicationID and passed to LicenseHelper.AddLicense when a
        /// license file is read.
        /// </summary>
        private const string category = "Mibero|IfcExport";
        private static readonly Guid licenseObtainerID = new Guid("{B26C7D86-8271-4888-A2DC-0B43714F3625}");

        private readonly string description;
        private readonly string author;
        private readonly string name;
        private readonly string version;
        private string helpFilePath;

        /// <summary>
        /// The image list is static, and every constructor call clears it and adds the bitmap
        /// again, so the index stored in this instance stays valid after the latest construction.
        /// </summary>
        private static ImageList classicImages = new ImageList();
        private int myCategoryImageIndex;

        #region Construction and Destruction

        /// <summary>
        /// Default Konstruktor.
        /// </summary>
        public IfcExport()
        {
            this.name = Strings.strPlugInName;
            this.description = Strings.strPlugInDescription;
            this.author = Strings.strPluginAuthor;
            this.version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            classicImages.TransparentColor = Color.Transparent;
            classicImages.Images.Clear();

            this.myCategoryImageIndex = classicImages.Images.Add(ResourceHelper.LoadBitmap("imgBIMExport"), classicImages.TransparentColor);
        }

        /// <summary>
        /// Initialisierung des PlugIns.
        /// </summary>
        /// <param name="plugInHost">PlugIn Host.</param>
        public void Initialize(IPlugInHost plugInHost)
        {
            // The plug-in refuses to load in any host whose AppGuid differs from this value,
            // throwing before any menu or ribbon entry is registered.
            if (!Application.AppGuid.Equals(new Guid("{F31195C4-204B-41D3-9988-13370C5A091A}")))
            {
                throw new InvalidHostAppException();
            }

            var PlugInMenu = new PlugInMenuEntry(this, Strings.mnuFileExport, MenuCategories.File, SubMenuCategories.fileExport, new MenuEntryEventHandler(this.OnMenuEntryClick), 0, null);
            PlugInMenu.Activate = MenuEntryActivation.AfterPostExecData;
            plugInHost.MenuAddEntry(PlugInMenu);

            this.helpFilePath = plugInHost.GetHelpFilePath(Strings.strHelpFile);
            // The help menu entry is added only when the host returns a help file path, so
            // OnMenuEntryClickHilfe never runs with a null path.
            if (this.helpFilePath != null)
            {
                var PlugInMenuHelp = new PlugInMenuEntry(this, Strings.strPlugInName, MenuCategories.Help, SubMenuCategories.help, new MenuEntryEventHandler(this.OnMenuEntryClickHilfe), 1, null);
                plugInHost.MenuAddEntry(PlugInMenuHelp);
            }

            RibbonTabData rt = new RibbonTabData("RibbonWizards", classicImages)
            {
                RibbonText = Strings.strAssistants
            };
            RibbonGroupData rg = new RibbonGroupData(Strings.strRibbonText)
            {
                GroupText = Strings.strRibbonText,
            };
            rt.Groups.Add(rg);

            CategoryToolsData ct = new CategoryToolsData(new Guid(Strings.guidIFCExport))
            {
                CategoryPlugIn = this,
                CategoryAndToolsImageList = classicImages,
                CategoryImageIndex = this.myCategoryImageIndex,
                CategoryName = Strings.strPlugInName,
                CategoryToolTipText = Strings.strPlugInName,
                CategoryTools = new ToolsDataList()
            };

            ToolsData t = new ToolsData(new Guid(Strings.guidIFCExportWizardTool))
            {
                ToolName = Strings.strStartIFCExport,
                ToolType = ToolsData.TypeOfTool.ToolStart,
                ToolImageIndex = this.myCategoryImageIndex,
                ToolTipText = Strings.strStartIFCExport,
                SubOrHowTools = new ToolsDataList()
            };
            // The same ToolsData instance is placed both in the category tools and in the ribbon
            // group, so both entries start the export through the same handler.
            t.ToolClickHandler += new ToolClickEventHandler(this.OnMenuEntryClick);
            ct.CategoryTools.Add(t);

            rg.ToolsDataList.Add(t);

            plugInHost.CategoryAddTools(ct, null, string.Empty);
            plugInHost.AddRibbonTabWithGroupsAndTools(rt);

            // add type against the IOManager's registry
            IOManager.IORegistry[CyFileType.Graphics2D].Writers.Add(new IfcWriter());
        }

        /// <summary>
        /// Dispose all resources.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region User-Properties

        /// <summary>
        /// Gibt die Beschreibung zurück.
        /// </summary>
        public string Description
        {
            get
            {
                return (this.description);
            }
        }

        /// <summary>
        /// Gibt den Herausgeber zurück.
        /// </summary>
        public string Author
        {
            get
            {
                return (this.author);
            }
        }

        /// <summary>
        /// Gibt den Namen des PlugIns zurück.
        /// </summary>
        public string Name
        {
            get
            {
                return (this.name);
            }
        }

        /// <summary>
        /// Gibt die Version des PlugIns zurück.
        /// </summary>
        public string Version
        {
            get
            {
                return (this.version);
            }
        }
        #endregion

        #region ILicenseComponent

        /// <summary>
        /// Gibt die eindeutige Applikations-Id zurück.
        /// </summary>
        public string ApplicationID
        {
            get
            {
                return (category);
            }
        }

        /// <summary>
        /// Gibt zurück, ob das PlugIn lizensiert ist.
        /// </summary>
        public bool IsLicensed
        {
            get
            {
                // This always returns true, regardless of what TrialDaysLeft or TrialExpired
                // report.
                return (true);
            }
        }

        /// <summary>
        /// Gibt zurück, wieviele Tage der Testzeitraum noch währt.
        /// </summary>
        public int TrialDaysLeft
        {
            get
            {
                return (LicenseHelper.TrialDaysLeft(licenseObtainerID));
            }
        }

        /// <summary>
        /// Gibt zurück, ob der Testzeitraum abgelaufen ist.
        /// </summary>
        public bool TrialExpired
        {
            get
            {
                return (LicenseHelper.HasExpired(licenseObtainerID));
            }
        }

        /// <summary>
        /// Liest die vorhandene Lizenzdatei aus.
        /// </summary>
        /// <param name="path">Der zu durchsuchende Pfad.</param>
        /// <returns>1 wenn die Lizenzdatei hinzugefügt wurde, andernfalls 0.</returns>
        public int ReadLicenseFile(string path)
        {
            if (!LicenseHelper.AddLicense(path, this.ApplicationID))
            {
                return 0;
            }
            return 1;
        }
        #endregion

        #region Menu methods

        /// <summary>
        /// Menu click event method.
        /// </summary>
        /// <param name="view">View to create the data write to.</param>
        /// <param name="plugInKey">String containing the plug-in key.</param>
        private void OnMenuEntryClick(IView view, string plugInKey)
        {
            // Menu clicks carry no tool Guid, so Guid.Empty is passed on.
            this.OnMenuEntryClick(view, Guid.Empty);
        }

        /// <summary>
        /// Called after the user clicked command tool.
        /// </summary>
        /// <param name="view">CyCore.View.</param>
        /// <param name="toolGuid">Guid of the PlugIn context menu tool that has been clicked.</param>
        private void OnMenuEntryClick(IView view, Guid toolGuid)
        {
            if (view == null)
            {
                return;
            }

            // When no top view exists, a new 2D view is created and the lookup runs once more; a
            // second failure leaves mapView null, and the next line then throws.
            ViewMap2D mapView = GetCurrentMapView();
            if (mapView == null)
            {
                Application.DocManager.New2DView();
                mapView = GetCurrentMapView();
            }

            var dialogData = new IfcExportData(mapView.ViewMan2D);
            dialogData.Initialize();

            if (dialogData.ShowDialog(Application.MDIWindow) == DialogResult.OK)
            {
                //Initiate the write object:
                IWriter writer = IOManager.IORegistry[CyFileType.Graphics2D].FindWriterByExtension("x.ifc");
                if (!(writer is IGraphics2DWriter))
                {
                    return;
                }
                CySaveFileDialog saveFileDialog = new CySaveFileDialog(CyFileType.Undefined, writer);

                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                //Save into the real file:
                IGraphics2DWriter realWriter = saveFileDialog.ChosenWriter as IGraphics2DWriter;
                if (realWriter != null)
                {
                    string file = saveFileDialog.ChosenFile;
                    IfcWriter ifcWriter = realWriter as IfcWriter;
                    if (ifcWriter != null)
                    {
                        // The dialog data is handed over before writing, and the null object list
                        // that follows means the IfcWriter must take its objects from that data.
                        ifcWriter.ExportData = dialogData;
                        // The extension is adjusted only for the IfcWriter; any other writer
                        // receives the chosen file name as it is.
                        file = dialogData.AdaptExtension(file);
                    }
                    realWriter.Write((V2DObjectList)null, file);
                }
                else
                {
                    MessageBox.Show(Strings.msgNoWriter, this.name, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Find current ViewMap2D view.
        /// </summary>
        /// <returns>ViewMap2D object.</returns>
        private static ViewMap2D GetCurrentMapView()
        {
            // Only a 2D map whose ViewMan is a ViewManTopView is taken, and the first one in view
            // order wins.
            return Application.ActiveDocument.Views.Cast<IView>()
                .Select(x => x.ViewMap)
                .OfType<ViewMap2D>()
                .FirstOrDefault(x => x.ViewMan is ViewManTopView);
        }

        /// <summary>
        /// Called when the user clicks the menu entry.
        /// </summary>
        /// <param name="view">CyCore.View.</param>
        /// <param name="plugInKey">String containing the plug-in key.</param>
        private void OnMenuEntryClickHilfe(IView view, string plugInKey)
        {
            Help.ShowHelp(Application.MDIForm, this.helpFilePath, HelpNavigator.TableOfContents);
        }
        #endregion
    }
}
