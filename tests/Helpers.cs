using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Cad.CyCore;
using Cad.CyCore.PlugIn;
using Cad.CyGUI;
using Xunit;
using Application = Cad.CyCore.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cad.PlugIns.IfcExport.Tests
{
    /// <summary>
    /// A host that records what the plug-in registers and answers the help path it is given.
    /// </summary>
    internal sealed class TestHost : IPlugInHost
    {
        public string HelpPath;
        public string RequestedHelpFile;
        public readonly List<PlugInMenuEntry> MenuEntries = new List<PlugInMenuEntry>();
        public readonly List<CategoryToolsData> Categories = new List<CategoryToolsData>();
        public readonly List<RibbonTabData> RibbonTabs = new List<RibbonTabData>();

        public void MenuAddEntry(PlugInMenuEntry entry) => this.MenuEntries.Add(entry);

        public string GetHelpFilePath(string fileName)
        {
            this.RequestedHelpFile = fileName;
            return this.HelpPath;
        }

        public void CategoryAddTools(CategoryToolsData category, object parent, string key) => this.Categories.Add(category);

        public void AddRibbonTabWithGroupsAndTools(RibbonTabData tab) => this.RibbonTabs.Add(tab);

        /// <summary>Makes the plug-in, as the host does, and initialises it with this host.</summary>
        public static TestHost Load(string helpPath = null)
        {
            var host = new TestHost { HelpPath = helpPath };
            new IfcExport().Initialize(host);
            return host;
        }
    }

    /// <summary>
    /// Test documents and exports run through the dialogs as a user would.
    /// </summary>
    internal static class Run
    {
        /// <summary>Reads a plan (lines of the example host's plan format) into the active document.</summary>
        public static CyDocument Plan(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".plan");
            File.WriteAllLines(path, lines);
            Application.ActiveDocument = HostDemo.PlanReader.Read(path);
            File.Delete(path);
            return Application.ActiveDocument;
        }

        /// <summary>Reads the test plan that holds every element kind.</summary>
        public static CyDocument House() => Plan(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "house.plan")));

        /// <summary>
        /// Runs a handler; a timer accepts the export dialog (after <paramref name="inDialog"/>),
        /// types <paramref name="fileName"/> into the save dialog and closes every message box.
        /// Returns the captions of the message boxes.
        /// </summary>
        public static List<string> Export(Action handler, string fileName, Action<Form> inDialog = null)
        {
            var captions = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is IfcExportDialog && form.Visible && form.Tag == null)
                    {
                        form.Tag = "seen";
                        inDialog?.Invoke(form);
                        if (form.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).Enabled)
                        {
                            form.DialogResult = DialogResult.OK;
                        }
                    }
                    else if (form is CySaveFileDialog && form.Visible)
                    {
                        form.Controls.OfType<TextBox>().Single().Text = fileName;
                        form.DialogResult = DialogResult.OK;
                    }
                    else if (form.GetType().Name == "MessageBoxForm" && form.Visible)
                    {
                        captions.Add(form.Text);
                        form.Close();
                        if (form.Owner is IfcExportDialog dialog)
                        {
                            dialog.DialogResult = DialogResult.Cancel;
                        }
                    }
                }
            };
            timer.Start();
            try
            {
                handler();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return captions;
        }

        public static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    }

    /// <summary>An IFC file as entity lines.</summary>
    internal sealed class IfcFile
    {
        private static readonly Regex Line = new Regex(@"^#\d+=(\w+)\((.*)\);$", RegexOptions.Multiline);

        public IfcFile(string path)
        {
            this.Text = File.ReadAllText(path);
            this.Lines = Line.Matches(this.Text).Cast<Match>().Select(m => Tuple.Create(m.Groups[1].Value, m.Groups[2].Value)).ToList();
        }

        public string Text { get; }

        public List<Tuple<string, string>> Lines { get; }

        public int Count(string entity) => this.Lines.Count(l => l.Item1 == entity);

        public IEnumerable<string> Arguments(string entity) => this.Lines.Where(l => l.Item1 == entity).Select(l => l.Item2);
    }
}
