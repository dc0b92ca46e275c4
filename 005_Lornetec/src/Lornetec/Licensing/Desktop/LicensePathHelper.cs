using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lornetec.Settings;

namespace Lornetec.Licensing.Desktop
{
    public static class LicensePathHelper
    {
        /// <summary>
        /// Gets the shared MetaClean data directory root.
        /// </summary>
        [SuppressMessage("Security", "S1075", Justification = "Local file path for license storage")]
        public static string GetMetaCleanLicenseDirectory() {
            return ProductDirectories.ZaldeRexAppData;
        }


        /// <summary>
        /// Gets the full path to the license file in the shared MetaClean folder.
        /// </summary>
        public static string GetMetaCleanLicensePath() {
            // The file name is fixed as license.json inside that shared directory.
            return Path.Combine(GetMetaCleanLicenseDirectory(), "license.json");
        }
    }
}
