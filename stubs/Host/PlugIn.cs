// Stand-in for the CAD host program's API: the plug-in framework, the licence server, the
// writer registry and the host's exceptions.
namespace Cad.CyCore.PlugIn
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>The menus a plug-in can add to.</summary>
    public enum MenuCategories
    {
        File,
        Help
    }

    /// <summary>The sub-menus a plug-in can add to.</summary>
    public enum SubMenuCategories
    {
        fileExport,
        help
    }

    /// <summary>When a menu entry is active.</summary>
    public enum MenuEntryActivation
    {
        Always,
        AfterPostExecData
    }

    /// <summary>Called when a menu entry is clicked.</summary>
    public delegate void MenuEntryEventHandler(IView view, string plugInKey);

    /// <summary>Called when a tool is clicked.</summary>
    public delegate void ToolClickEventHandler(IView view, Guid toolGuid);

    /// <summary>A plug-in.</summary>
    public interface IPlugIn : IDisposable
    {
        void Initialize(IPlugInHost plugInHost);
        string Description { get; }
        string Author { get; }
        string Name { get; }
        string Version { get; }
    }

    /// <summary>The host as a plug-in sees it.</summary>
    public interface IPlugInHost
    {
        void MenuAddEntry(PlugInMenuEntry entry);
        string GetHelpFilePath(string fileName);
        void CategoryAddTools(CategoryToolsData category, object parent, string key);
        void AddRibbonTabWithGroupsAndTools(RibbonTabData tab);
    }

    /// <summary>A menu entry of a plug-in.</summary>
    public class PlugInMenuEntry
    {
        public PlugInMenuEntry(IPlugIn plugIn, string text, MenuCategories category, SubMenuCategories subCategory, MenuEntryEventHandler handler, int index, Image image)
        {
            this.PlugIn = plugIn;
            this.Text = text;
            this.Category = category;
            this.SubCategory = subCategory;
            this.Handler = handler;
        }

        public IPlugIn PlugIn { get; }
        public string Text { get; }
        public MenuCategories Category { get; }
        public SubMenuCategories SubCategory { get; }
        public MenuEntryEventHandler Handler { get; }
        public MenuEntryActivation Activate { get; set; }
    }

    /// <summary>A ribbon tab.</summary>
    public class RibbonTabData
    {
        public RibbonTabData(string key, ImageList images)
        {
            this.Images = images;
        }

        public ImageList Images { get; }
        public string RibbonText { get; set; }
        public List<RibbonGroupData> Groups { get; } = new List<RibbonGroupData>();
    }

    /// <summary>A group of a ribbon tab.</summary>
    public class RibbonGroupData
    {
        public RibbonGroupData(string key)
        {
        }

        public string GroupText { get; set; }
        public ToolsDataList ToolsDataList { get; } = new ToolsDataList();
    }

    /// <summary>A category of tools.</summary>
    public class CategoryToolsData
    {
        public CategoryToolsData(Guid guid)
        {
            this.Guid = guid;
        }

        public Guid Guid { get; }
        public IPlugIn CategoryPlugIn { get; set; }
        public ImageList CategoryAndToolsImageList { get; set; }
        public int CategoryImageIndex { get; set; }
        public string CategoryName { get; set; }
        public string CategoryToolTipText { get; set; }
        public ToolsDataList CategoryTools { get; set; }
    }

    /// <summary>A tool.</summary>
    public class ToolsData
    {
        /// <summary>The kinds of tools.</summary>
        public enum TypeOfTool
        {
            ToolStart
        }

        public ToolsData(Guid guid)
        {
            this.Guid = guid;
        }

        public Guid Guid { get; }
        public string ToolName { get; set; }
        public string ToolTipText { get; set; }
        public TypeOfTool ToolType { get; set; }
        public int ToolImageIndex { get; set; }
        public ToolsDataList SubOrHowTools { get; set; }

        public event ToolClickEventHandler ToolClickHandler;

        /// <summary>What the host does when the tool is clicked.</summary>
        public void Click(IView view) => this.ToolClickHandler?.Invoke(view, this.Guid);
    }

    /// <summary>A list of tools.</summary>
    public class ToolsDataList : List<ToolsData>
    {
    }

    /// <summary>Thrown by a plug-in that is loaded by a host it is not made for.</summary>
    public class InvalidHostAppException : Exception
    {
    }
}

namespace Cad.CyCore.Licensing
{
    using System;

    /// <summary>A licensed component.</summary>
    public interface ILicenseComponent
    {
        string ApplicationID { get; }
        bool IsLicensed { get; }
        int TrialDaysLeft { get; }
        bool TrialExpired { get; }
        int ReadLicenseFile(string path);
    }

    /// <summary>
    /// Stands for the licence server. It always refuses: no licence is added, no trial is left,
    /// every trial has expired.
    /// </summary>
    public static class LicenseHelper
    {
        public static bool AddLicense(string path, string applicationId) => false;

        public static int TrialDaysLeft(Guid obtainerId) => 0;

        public static bool HasExpired(Guid obtainerId) => true;
    }
}

namespace Cad.CyUtil
{
    using System;

    /// <summary>An argument that must not be null was null.</summary>
    public class BaseArgumentNullException : ArgumentNullException
    {
        public BaseArgumentNullException(string paramName) : base(paramName)
        {
        }
    }

    /// <summary>An argument had a value that is not allowed.</summary>
    public class BaseArgumentException : ArgumentException
    {
        public BaseArgumentException(string message, string paramName) : base(message, paramName)
        {
        }
    }
}

namespace Cad.CyUtil.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Cad.CyCore.V2D;

    /// <summary>The kinds of files the registry knows.</summary>
    public enum CyFileType
    {
        Undefined,
        Graphics2D
    }

    /// <summary>A file type: a description and its extensions.</summary>
    public class FileTypeDescription
    {
        public FileTypeDescription(string description, int extensionCount)
        {
            this.Extensions = new string[extensionCount];
        }

        public string[] Extensions { get; }
    }

    /// <summary>A list of file types.</summary>
    public class FileTypeDescriptionList : List<FileTypeDescription>
    {
        public FileTypeDescriptionList(int capacity) : base(capacity)
        {
        }
    }

    /// <summary>The options of a writer.</summary>
    public class WriterOptions
    {
    }

    /// <summary>A file writer.</summary>
    public interface IWriter
    {
        string Name { get; }
        FileTypeDescriptionList SupportedFileTypes { get; }
        WriterOptions WriterOptions { get; }
    }

    /// <summary>A writer of 2D documents.</summary>
    public interface IGraphics2DWriter : IWriter
    {
        bool Write(V2DObjectList objects, string fileName);
    }

    /// <summary>The writers of one kind of file.</summary>
    public class IORegistryEntry
    {
        public List<IWriter> Writers { get; } = new List<IWriter>();

        /// <summary>Gets the writer whose file types include the file's extension.</summary>
        public IWriter FindWriterByExtension(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            return this.Writers.FirstOrDefault(w => w.SupportedFileTypes.Any(t => t.Extensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase))));
        }
    }

    /// <summary>The registry of readers and writers.</summary>
    public static class IOManager
    {
        public static IORegistry IORegistry { get; } = new IORegistry();
    }

    /// <summary>The registry entries by file kind.</summary>
    public class IORegistry
    {
        private readonly Dictionary<CyFileType, IORegistryEntry> m_Entries = new Dictionary<CyFileType, IORegistryEntry>();

        public IORegistryEntry this[CyFileType type]
        {
            get
            {
                if (!this.m_Entries.TryGetValue(type, out var entry))
                {
                    this.m_Entries[type] = entry = new IORegistryEntry();
                }
                return entry;
            }
        }
    }
}
