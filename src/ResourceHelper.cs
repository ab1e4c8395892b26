namespace Cad.PlugIns.IfcExport
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// C#-file containing the ResourceHelper containing localized strings for export dialog.
    /// </summary>
    public sealed class ResourceHelper
    {
        private static readonly ResourceManager StringResourceManager;
        private static readonly ResourceManager ImageResourceManager;

        /// <summary>
        /// Initializes static members of the <see cref="ResourceHelper"/> class.
        /// </summary>
        static ResourceHelper()
        {
            // These base names must match the embedded resource names, or every lookup fails at
            // run time.
            StringResourceManager = new ResourceManager("Cad.PlugIns.IfcExport.Resources.Strings", typeof(ResourceHelper).Assembly);
            ImageResourceManager = new ResourceManager("Cad.PlugIns.IfcExport.Resources.Images", typeof(ResourceHelper).Assembly);
        }

        /// <summary>
        /// Gets a string from the string resources.
        /// </summary>
        /// <param name="name">Resource name.</param>
        /// <returns>Resource string.</returns>
        public static string GetString(string name)
        {
            return StringResourceManager.GetString(name);
        }

        /// <summary>
        /// Loads the bitmap from the image resources.
        /// </summary>
        /// <param name="name">Resource name.</param>
        /// <returns>Loaded bitmap.</returns>
        public static Bitmap LoadBitmap(string name)
        {
            // The resource image is copied into a new Bitmap; a missing name gives a null image,
            // and the Bitmap constructor then throws.
            return (new Bitmap((Image)ImageResourceManager.GetObject(name)));
        }
    }
}
