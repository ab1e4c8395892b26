namespace Cad.PlugIns.IfcExport
{
    /// <summary>
    /// C#-file containing a data type item, providing an IfcFileType and its string representation.
    /// </summary>
    public class IfcFileTypeItem
    {
        private readonly IfcFileType m_FileType;
        private readonly string m_Text;

        private object m_Tag;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IfcFileTypeItem()
        {
            // The parameterless constructor always yields IfcUnknown with this fixed label.
            this.m_FileType = IfcFileType.IfcUnknown;
            this.m_Text = "Unknown type.";
        }

        /// <summary>
        /// Alternative constructor.
        /// </summary>
        /// <param name="type">The predefined value of enum IfcFileType.</param>
        public IfcFileTypeItem(IfcFileType type)
        {
            this.m_FileType = type;
            // These labels are fixed strings and are not taken from the resources; any value other
            // than the three listed gets the "Not supported!" label.
            switch (this.m_FileType)
            {
                case IfcFileType.Ifc4:
                    this.m_Text = "IFC 4";
                    break;

                case IfcFileType.Ifc2X4:
                    this.m_Text = "IFC 2x4";
                    break;

                case IfcFileType.Ifc2X3:
                    this.m_Text = "IFC 2x3";
                    break;

                default:
                    this.m_Text = "Not supported!";
                    break;
            }
        }

        /// <summary>
        /// Gets type of ifc file.
        /// </summary>
        public IfcFileType FileType
        {
            get { return this.m_FileType; }
        }

        /// <summary>
        /// Gets text describing selected file type quite detailed to show in dialog.
        /// </summary>
        public string Text
        {
            get { return this.m_Text; }
        }

        /// <summary>
        /// Gets or sets an untypes Object for saving extra information to IfcFileType object.
        /// </summary>
        public object Tag
        {
            get { return this.m_Tag; }
            set { this.m_Tag = value; }
        }

        /// <summary>
        /// Converts this IfcFileType to its friendly string representation.
        /// </summary>
        /// <returns>The IfcFileType's friendly string representation.</returns>
        public override string ToString()
        {
            // Returning Text makes list controls that call ToString display the label.
            return this.Text;
        }
    }
}
