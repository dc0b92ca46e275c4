/*
 * Gives typed access to the add-in's embedded resources. The ResourceManager is created on first
 * use, and Culture, when set, picks which localized entry each lookup returns.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Lornetec.CompareTool.OutlookAddIn.Properties
{
    /// <summary>
    /// Strongly-typed access to the add-in's embedded resources (Properties/Resources.resx).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("Lornetec.CompareTool.OutlookAddIn.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// A null Culture makes the lookup use the current UI culture. The cast throws if the entry
        /// exists but is not a Bitmap.
        /// </summary>
        internal static Bitmap outlook_app_icon_48x48 => (Bitmap)ResourceManager.GetObject("outlook_app_icon_48x48", Culture);
    }
}
