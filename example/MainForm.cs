namespace HostDemo
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Cad.CyCore;
    using Cad.CyCore.PlugIn;
    using Cad.PlugIns.IfcExport;

    /// <summary>
    /// The host's main window: it loads the plug-in and shows what the plug-in registered, File >
    /// Export and Help entries as menu items and the ribbon tools as tool buttons.
    /// </summary>
    public class MainForm : Form, IPlugInHost
    {
        private readonly ToolStripMenuItem m_Export = new ToolStripMenuItem("Exportieren");
        private readonly ToolStripMenuItem m_Help = new ToolStripMenuItem("Hilfe");
        private readonly ToolStrip m_Ribbon = new ToolStrip();

        public MainForm()
        {
            var document = Cad.CyCore.Application.ActiveDocument;
            this.Text = "HostDemo - " + document.DocumentName;
            this.ClientSize = new Size(640, 400);
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("Datei");
            file.DropDownItems.Add(this.m_Export);
            file.DropDownItems.Add(new ToolStripMenuItem("Beenden", null, (s, e) => this.Close()));
            menu.Items.AddRange(new ToolStripItem[] { file, this.m_Help });
            var objects = new ListBox { Dock = DockStyle.Fill };
            objects.Items.AddRange(document.Objects.Select(o => (object)(o.GetType().Name + ": " + o.ItemDescription + " (" + o.Foil?.Name + ")")).ToArray());
            this.Controls.AddRange(new Control[] { objects, this.m_Ribbon, menu });
            this.MainMenuStrip = menu;

            Cad.CyCore.Application.MDIWindow = this;
            Cad.CyCore.Application.MDIForm = this;
            this.PlugIn = new IfcExport();
            this.PlugIn.Initialize(this);
        }

        /// <summary>Gets the loaded plug-in.</summary>
        public IfcExport PlugIn { get; }

        /// <summary>Gets the view the handlers work on: the document's first view.</summary>
        public static IView ActiveView => Cad.CyCore.Application.ActiveDocument.Views.FirstOrDefault();

        public void MenuAddEntry(PlugInMenuEntry entry)
        {
            var parent = entry.Category == MenuCategories.Help ? this.m_Help : this.m_Export;
            parent.DropDownItems.Add(new ToolStripMenuItem(entry.Text, null, (s, e) => entry.Handler(ActiveView, entry.PlugIn.Name)));
        }

        /// <summary>Gets the help file of that name in the help folder beside the program, or null.</summary>
        public string GetHelpFilePath(string fileName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", fileName);
            return File.Exists(path) ? path : null;
        }

        public void CategoryAddTools(CategoryToolsData category, object parent, string key)
        {
        }

        public void AddRibbonTabWithGroupsAndTools(RibbonTabData tab)
        {
            foreach (var group in tab.Groups)
            {
                this.m_Ribbon.Items.Add(new ToolStripLabel(tab.RibbonText + " / " + group.GroupText));
                foreach (var tool in group.ToolsDataList)
                {
                    this.m_Ribbon.Items.Add(new ToolStripButton(tool.ToolName, tab.Images.Images[tool.ToolImageIndex], (s, e) => tool.Click(ActiveView)) { ToolTipText = tool.ToolTipText });
                }
            }
        }
    }
}
