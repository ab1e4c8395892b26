/*
 * Shows and edits an IfcExportData in place: the file type, the selected foils, and the type
 * selection through categories. Every change is written to the data at once, and the counts line
 * is refreshed by rebuilding the selected entities. An empty plan shows a message and leaves OK
 * disabled once the dialog appears.
 */
namespace Cad.PlugIns.IfcExport
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using CyAEC;
    using CyCore;
    using PlugIns.IfcExport.Resources;

    /// <summary>
    /// C#-file containing the IfcExport dialog: file type, foils, categories and object counts.
    /// </summary>
    public class IfcExportDialog : Form
    {
        /// <summary>
        /// The dialog writes into this object directly; nothing here undoes those changes when the
        /// dialog is cancelled.
        /// </summary>
        private readonly IfcExportData m_Data;
        private readonly ComboBox m_FileType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 10, Top = 25, Width = 360 };
        private readonly CheckedListBox m_Foils = new CheckedListBox { Left = 10, Top = 75, Width = 175, Height = 180, CheckOnClick = true };
        private readonly CheckedListBox m_Categories = new CheckedListBox { Left = 195, Top = 75, Width = 175, Height = 180, CheckOnClick = true };
        private readonly Label m_Count = new Label { Left = 10, Top = 265, Width = 360 };
        private readonly Button m_Ok = new Button { Text = "OK", Left = 210, Top = 295, DialogResult = DialogResult.OK };

        /// <summary>
        /// Dialog constructor.
        /// </summary>
        /// <param name="data">The dialog data the dialog works on.</param>
        public IfcExportDialog(IfcExportData data)
        {
            this.m_Data = data;
            this.ClientSize = new Size(380, 330);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;

            this.m_FileType.Items.AddRange(new object[] { new IfcFileTypeItem(IfcFileType.Ifc2X3), new IfcFileTypeItem(IfcFileType.Ifc2X4), new IfcFileTypeItem(IfcFileType.Ifc4) });
            // If the data's file type is not one of the three listed, nothing is selected.
            this.m_FileType.SelectedItem = this.m_FileType.Items.Cast<IfcFileTypeItem>().FirstOrDefault(x => x.FileType == data.FileType);
            // The handler is attached after the first selection, so opening the dialog does not
            // write the file type back.
            this.m_FileType.SelectedIndexChanged += (s, e) => this.m_Data.FileType = ((IfcFileTypeItem)this.m_FileType.SelectedItem).FileType;

            for (int i = 0; i < data.FoilSelection.Count; i++)
            {
                BFoil foil = data.FoilSelection.GetFoil(i);
                // AEC foils show their extended name; any other foil shows its plain name.
                this.m_Foils.Items.Add(new ListItem(foil, (foil as BFoilAEC)?.NameExtended ?? foil.Name), data.FoilSelection.IsSelected(i));
            }
            this.m_Foils.ItemCheck += this.OnFoilCheck;

            foreach (Category category in data.CategorySelection)
            {
                // A category is checked when at least one of its types is selected, so a partly
                // selected category also shows as checked.
                this.m_Categories.Items.Add(category, category.Types.Any(data.TypeSelection.Contains));
            }
            // The check handlers are attached after the lists are filled, so the initial check
            // states do not change the data.
            this.m_Categories.ItemCheck += this.OnCategoryCheck;

            var cancel = new Button { Text = "Abbrechen", Left = 295, Top = 295, DialogResult = DialogResult.Cancel };
            this.Controls.AddRange(new Control[]
            {
                new Label { Text = "Dateityp", Left = 10, Top = 5, Width = 360 }, this.m_FileType,
                new Label { Text = "Layer", Left = 10, Top = 55, Width = 175 }, this.m_Foils,
                new Label { Text = "Kategorien", Left = 195, Top = 55, Width = 175 }, this.m_Categories,
                this.m_Count, this.m_Ok, cancel
            });
            this.AcceptButton = this.m_Ok;
            this.CancelButton = cancel;
            // Sets the counts line before the dialog is first shown.
            this.UpdateCount();
        }

        /// <summary>
        /// An empty plan cannot be exported: the message is shown and OK stays disabled.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (this.m_Data.IsEmpty)
            {
                this.m_Ok.Enabled = false;
                MessageBox.Show(this, Strings.msgNoContent, Strings.strAttention, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void OnFoilCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the item's state changes, so the new state is read from
            // e.NewValue.
            this.m_Data.FoilSelection.SetSelected(((ListItem)this.m_Foils.Items[e.Index]).Foil, e.NewValue == CheckState.Checked);
            this.UpdateCount();
        }

        /// <summary>
        /// Unchecking a category takes its types out of the type selection; checking puts them back.
        /// </summary>
        private void OnCategoryCheck(object sender, ItemCheckEventArgs e)
        {
            foreach (Type type in ((Category)this.m_Categories.Items[e.Index]).Types)
            {
                // Removing first and then adding means each type is in the selection at most once
                // after the handler. A type shared by two categories is removed when either of
                // them is unchecked.
                this.m_Data.TypeSelection.Remove(type);
                if (e.NewValue == CheckState.Checked)
                {
                    this.m_Data.TypeSelection.Add(type);
                }
            }
            this.UpdateCount();
        }

        private void UpdateCount()
        {
            // The selected entities are rebuilt before the counts are read, so the numbers match
            // the current foil and type selection.
            this.m_Data.CreateSelectedEntities();
            this.m_Count.Text = string.Format("Objekte: {0} von {1} ausgewählt", this.m_Data.SelectedEntityCount, this.m_Data.EntityCount);
        }

        /// <summary>
        /// A foil with the text the list shows.
        /// </summary>
        private sealed class ListItem
        {
            /// <summary>
            /// CheckedListBox shows ToString, so the list shows Text while Foil is kept for
            /// OnFoilCheck.
            /// </summary>
            public ListItem(BFoil foil, string text)
            {
                this.Foil = foil;
                this.Text = text;
            }

            public BFoil Foil { get; }

            public string Text { get; }

            public override string ToString()
            {
                return this.Text;
            }
        }
    }
}
