/*
 * Each test drives the plug-in the way the host would: it reads the house plan into the active
 * document, loads the plug-in through a recording TestHost and then calls the registered menu
 * handlers and ribbon tools. Exports run under Run.Export, whose timer answers the modal dialogs
 * while the handler blocks, so the tests read only the written files and the message box captions.
 * Application.AppGuid and the active document are shared statics, which is why the assembly turns
 * off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cad.CyCore.PlugIn;
using Cad.CyUtil.IO;
using Xunit;
using Application = Cad.CyCore.Application;

namespace Cad.PlugIns.IfcExport.Tests
{
    /// <summary>
    /// One test a job, through the plug-in as the host joins it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Load_RegistersEntriesToolAndWriter_AndAnotherHostIsRefused()
        {
            Run.House();
            var host = TestHost.Load(helpPath: "/help/Mibero_Assistenten.htm");

            var export = host.MenuEntries.Single(e => e.Category == MenuCategories.File);
            // The export entry is only active once data has been processed; the tuple form checks
            // text, submenu and activation in one assertion.
            Assert.Equal(("IFC-Export...", SubMenuCategories.fileExport, MenuEntryActivation.AfterPostExecData), (export.Text, export.SubCategory, export.Activate));
            Assert.Single(host.MenuEntries, e => e.Category == MenuCategories.Help);
            var tab = host.RibbonTabs.Single();
            var tool = tab.Groups.Single().ToolsDataList.Single();
            Assert.Equal(("Assistenten", "IFC-Export starten", ToolsData.TypeOfTool.ToolStart), (tab.RibbonText, tool.ToolName, tool.ToolType));
            var category = host.Categories.Single();
            Assert.Equal(new Guid("44DCD036-30E3-4000-86AF-BE8ABFAB1986"), category.Guid);
            Assert.Same(tool, category.CategoryTools.Single());
            Assert.NotNull(category.CategoryAndToolsImageList.Images[category.CategoryImageIndex]);
            Assert.IsType<IfcWriter>(IOManager.IORegistry[CyFileType.Graphics2D].FindWriterByExtension("x.ifc"));
            // A host that returns no help path gets no help menu entry.
            Assert.DoesNotContain(TestHost.Load().MenuEntries, e => e.Category == MenuCategories.Help);

            // With any other application guid, Initialize must throw before it registers anything.
            Application.AppGuid = Guid.NewGuid();
            var other = new TestHost();
            try
            {
                Assert.Throws<InvalidHostAppException>(() => new IfcExport().Initialize(other));
            }
            finally
            {
                // Put the accepted guid back, or every later TestHost.Load would throw too.
                Application.AppGuid = new Guid("{F31195C4-204B-41D3-9988-13370C5A091A}");
            }
            Assert.Empty(other.MenuEntries);
            Assert.Empty(other.RibbonTabs);
        }

        [Fact]
        public void Export_FromMenuEntryAndRibbonTool_WritesTheModel()
        {
            var document = Run.House();
            var host = TestHost.Load();
            string menuFile = Run.TempFile(), toolFile = Run.TempFile();

            // The menu run types a name without an extension, and the file is then read as
            // menuFile + ".ifc", so the export adds the extension. The ribbon run types ".IFC" and
            // the file is read under that same name.
            var captions = Run.Export(() => host.MenuEntries[0].Handler(document.Views[0], "IFCExport"), menuFile);
            Run.Export(() => host.RibbonTabs[0].Groups[0].ToolsDataList[0].Click(document.Views[0]), toolFile + ".IFC");

            // Only the menu run's captions are kept; it must show exactly one message box.
            Assert.Equal(new[] { "Ifc Export Daten" }, captions);
            var file = new IfcFile(menuFile + ".ifc");
            Assert.Contains("FILE_SCHEMA(('IFC2X3'));", file.Text);
            var expected = new (string Entity, int Count)[]
            {
                ("IFCPROJECT", 1), ("IFCSITE", 1), ("IFCBUILDING", 1), ("IFCBUILDINGSTOREY", 2), ("IFCPRESENTATIONLAYERASSIGNMENT", 3),
                ("IFCWALLSTANDARDCASE", 11), ("IFCOPENINGELEMENT", 5), ("IFCRELVOIDSELEMENT", 5), ("IFCDOOR", 1), ("IFCWINDOW", 4),
                ("IFCRELFILLSELEMENT", 4), ("IFCSPACE", 4), ("IFCSLAB", 6), ("IFCBEAM", 1), ("IFCCOLUMN", 2), ("IFCSTAIR", 1),
                ("IFCROOF", 3), ("IFCBUILDINGELEMENTPROXY", 3), ("IFCPROPERTYSET", 6),
            };
            // Comparing the whole table at once makes a failure show every count that differs, not
            // just the first one.
            Assert.Equal(expected, expected.Select(e => (e.Entity, file.Count(e.Entity))).ToArray());
            Assert.Equal(new[] { "*,.LENGTHUNIT.,$,.METRE." }, file.Arguments("IFCSIUNIT"));
            Assert.Contains(file.Arguments("IFCPROJECT"), a => a.Contains("'" + document.DocumentName + "'"));
            Assert.Contains(file.Arguments("IFCSITE"), a => a.Contains("(52,31,12),(13,24,36)"));
            // Field 2 is Name, after GlobalId and OwnerHistory. Neither holds a comma, so a plain
            // split finds it.
            Assert.Equal(new[] { "'Erdgeschoss'", "'Dachgeschoss'" }, file.Arguments("IFCBUILDINGSTOREY").Select(a => a.Split(',')[2]));
            Assert.Equal(
                new[] { "'Erdgeschoss - Grundriss'", "'Erdgeschoss - Einrichtung'", "'Dachgeschoss - Grundriss DG'" },
                file.Arguments("IFCPRESENTATIONLAYERASSIGNMENT").Select(a => a.Split(',')[0]));

            var tool = new IfcFile(toolFile + ".IFC");
            // Only the entity names are compared in order, because GlobalIds and the header date
            // differ between the two runs.
            Assert.Equal(file.Lines.Select(l => l.Item1), tool.Lines.Select(l => l.Item1));
        }

        [Fact]
        public void Help_EntryOnlyWithHelpPath_HandsOnThePathTheHostGave()
        {
            Run.House();
            Application.MDIForm = new Form();
            var host = TestHost.Load(helpPath: Path.GetFullPath("Mibero_Assistenten.htm"));

            var help = host.MenuEntries.Single(e => e.Category == MenuCategories.Help);
            help.Handler(null, help.PlugIn.Name);

            Assert.Equal(("Mibero_Assistenten.htm", SubMenuCategories.help, "IFCExport"), (host.RequestedHelpFile, help.SubCategory, help.Text));
            Assert.DoesNotContain(TestHost.Load().MenuEntries, e => e.Category == MenuCategories.Help);
        }

        [Fact]
        public void Defaults_FileTypeChosenInOneExport_StartsTheNext()
        {
            var document = Run.House();
            var host = TestHost.Load();
            object shown = null;

            // The first export picks combo index 2. The second only records the item the dialog
            // shows before it is accepted.
            Run.Export(() => host.MenuEntries[0].Handler(document.Views[0], "IFCExport"), Run.TempFile(), form => form.Controls.OfType<ComboBox>().Single().SelectedIndex = 2);
            Run.Export(() => host.MenuEntries[0].Handler(document.Views[0], "IFCExport"), Run.TempFile(), form => shown = form.Controls.OfType<ComboBox>().Single().SelectedItem);

            Assert.Equal(IfcFileType.Ifc4, ((IfcFileTypeItem)shown).FileType);
        }

        [Fact]
        public void Licence_AgainstTheRefusingLicenceServer()
        {
            var plugIn = new IfcExport();

            // A fresh plug-in with this licence file reads 0, reports the trial as expired with 0
            // days left, and still reports IsLicensed as true.
            Assert.Equal((0, true, 0, true, "Mibero|IfcExport"), (plugIn.ReadLicenseFile("licence.lic"), plugIn.TrialExpired, plugIn.TrialDaysLeft, plugIn.IsLicensed, plugIn.ApplicationID));
        }
    }
}
