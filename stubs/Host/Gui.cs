// Stand-in for the CAD host program's API: the dialog framework, the host's configuration of
// dialog defaults, the save dialog and the progress dialog.
namespace Cad.CyGUI.Base
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows.Forms;

    /// <summary>An object with data objects (addresses and the like).</summary>
    public class CyDialogObject
    {
        public DataObjectList DataObjects { get; } = new DataObjectList();
    }

    /// <summary>The data objects of a document.</summary>
    public class DataObjectList : List<object>
    {
        /// <summary>Gets the first data object of a type, or null.</summary>
        public object GetTypedObject(Type type) => this.FirstOrDefault(type.IsInstanceOfType);
    }

    /// <summary>
    /// The data of a dialog. <see cref="ShowDialog"/> shows a dialog of <see cref="DialogType"/>
    /// on a clone and copies the clone back on OK.
    /// </summary>
    [Serializable]
    public abstract class CyDialogData : ISerializable, ICloneable
    {
        protected CyDialogData()
        {
        }

        protected CyDialogData(CyDialogData source)
        {
        }

        public virtual string DialogTitle => string.Empty;

        public abstract Type DialogType { get; }

        public abstract void CopyValuesTo(CyDialogData destination);

        public abstract object Clone();

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Shows the dialog on a clone of the data; on OK copies the clone back and writes the
        /// defaults.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner)
        {
            var clone = (CyDialogData)this.Clone();
            using (var dialog = (Form)Activator.CreateInstance(this.DialogType, clone))
            {
                dialog.Text = this.DialogTitle;
                DialogResult result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    clone.CopyValuesTo(this);
                    (this as ICyDialogDefaultsProvider)?.WriteDefaults(new CyDialogDefaultsEventArgs(this, true));
                }
                return result;
            }
        }
    }

    /// <summary>Dialog data that keeps defaults in the host's configuration.</summary>
    public interface ICyDialogDefaultsProvider
    {
        bool ReadDefaults(CyDialogDefaultsEventArgs eventArgs);
        bool WriteDefaults(CyDialogDefaultsEventArgs eventArgs);
    }

    /// <summary>Gives dialog data its category of the host's configuration.</summary>
    public class CyDialogDefaultsEventArgs : EventArgs
    {
        private static readonly Dictionary<Type, ConfigCategory> Categories = new Dictionary<Type, ConfigCategory>();

        public CyDialogDefaultsEventArgs(object data, bool write)
        {
            lock (Categories)
            {
                if (!Categories.TryGetValue(data.GetType(), out var category))
                {
                    Categories[data.GetType()] = category = new ConfigCategory();
                }
                this.ConfigCategory = category;
            }
        }

        /// <summary>Gets the configuration category of the data's type, kept for the host's run.</summary>
        public ConfigCategory ConfigCategory { get; }
    }

    /// <summary>A category of the host's configuration.</summary>
    public class ConfigCategory
    {
        public ConfigOptions Options { get; } = new ConfigOptions();
        public Configuration Configuration { get; } = new Configuration();
    }

    /// <summary>The options of a configuration category.</summary>
    public class ConfigOptions
    {
        private readonly Dictionary<string, ConfigOption> m_Options = new Dictionary<string, ConfigOption>();

        /// <summary>Gets an option, or null when there is none.</summary>
        public ConfigOption this[string name] => this[name, false];

        /// <summary>Gets an option, made when it is missing and <paramref name="create"/> is set.</summary>
        public ConfigOption this[string name, bool create]
        {
            get
            {
                if (!this.m_Options.TryGetValue(name, out var option) && create)
                {
                    this.m_Options[name] = option = new ConfigOption();
                }
                return option;
            }
        }
    }

    /// <summary>An option of the configuration.</summary>
    public class ConfigOption
    {
        public object Value { get; set; }
    }

    /// <summary>The host's configuration; it lives as long as the host runs.</summary>
    public class Configuration
    {
        public bool PersistChanges() => true;
    }
}

namespace Cad.CyGUI
{
    using System.Drawing;
    using System.Windows.Forms;
    using Cad.CyUtil.IO;

    /// <summary>A window with an overall and a sub progress bar, each with a label.</summary>
    public class CyProgressDialog : Form
    {
        private readonly Label m_OverallLabel = new Label { Dock = DockStyle.Top };
        private readonly ProgressBar m_OverallBar = new ProgressBar { Dock = DockStyle.Top };
        private readonly Label m_SubLabel = new Label { Dock = DockStyle.Top };
        private readonly ProgressBar m_SubBar = new ProgressBar { Dock = DockStyle.Top };

        public CyProgressDialog()
        {
            this.ClientSize = new Size(360, 110);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            this.Controls.AddRange(new Control[] { this.m_SubBar, this.m_SubLabel, this.m_OverallBar, this.m_OverallLabel });
            this.ShowBothBars = false;
        }

        public int OverallMaximum { set => this.m_OverallBar.Maximum = value; }
        public string OverallText { set => this.m_OverallLabel.Text = value; }
        public int OverallValue { set => this.m_OverallBar.Value = System.Math.Min(value, this.m_OverallBar.Maximum); }
        public int SubMaximum { set => this.m_SubBar.Maximum = value; }
        public string SubText { set => this.m_SubLabel.Text = value; }
        public int SubValue { set => this.m_SubBar.Value = System.Math.Min(value, this.m_SubBar.Maximum); }

        /// <summary>Shows or hides the sub bar and its label.</summary>
        public bool ShowBothBars
        {
            set
            {
                this.m_SubBar.Visible = value;
                this.m_SubLabel.Visible = value;
            }
        }

        /// <summary>Advances the overall bar by one, and repaints when asked.</summary>
        public void UpdateOverallProgress(bool refresh)
        {
            this.OverallValue = this.m_OverallBar.Value + 1;
            if (refresh)
            {
                this.Refresh();
            }
        }

        /// <summary>Advances the overall bar by one.</summary>
        public void UpdateOverallProgress() => this.UpdateOverallProgress(false);

        /// <summary>Advances the sub bar by one.</summary>
        public void UpdateProgress() => this.SubValue = this.m_SubBar.Value + 1;
    }

    /// <summary>The host's save dialog: a file name box, OK and Cancel.</summary>
    public class CySaveFileDialog : Form
    {
        private readonly TextBox m_FileName = new TextBox { Left = 10, Top = 10, Width = 340 };

        public CySaveFileDialog(CyFileType fileType, IWriter writer)
        {
            this.ChosenWriter = writer;
            this.Text = "Speichern unter";
            this.ClientSize = new Size(360, 75);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            var ok = new Button { Text = "OK", Left = 190, Top = 40, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Abbrechen", Left = 275, Top = 40, DialogResult = DialogResult.Cancel };
            this.Controls.AddRange(new Control[] { this.m_FileName, ok, cancel });
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        public IWriter ChosenWriter { get; }
        public string ChosenFile => this.m_FileName.Text;
    }
}
