/*
 * Converts export initial-directory policies to display text and back. Any policy without its own
 * text, including None, shows the My Documents text. Parsing that text, or any unknown string,
 * gives None, so every value round-trips.
 */
namespace Lornetec.CompareTool.Configuration
{
    public static class ExportInitialDirectoryPolicyHelper
    {
        private const string OriginalLocation = "Original file path location";
        private const string RevisedLocation = "Revised file path location";

        private const string DefaultLocation = "My Documents (from Windows)";

        private const string PreviousLocation = "Previously used location while saving";

        public static string ToFriendlyString(this ExportInitialDirectoryPolicy policy)
        {
            return policy switch
            {
                ExportInitialDirectoryPolicy.Original => OriginalLocation,
                ExportInitialDirectoryPolicy.Revised => RevisedLocation,
                ExportInitialDirectoryPolicy.PreviousLocation => PreviousLocation,
                _ => DefaultLocation,
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive; the default-location text has no arm of its own
        /// and so maps to None.
        /// </summary>
        public static ExportInitialDirectoryPolicy FromFriendlyString(string friendlyString)
        {
            return friendlyString switch
            {
                OriginalLocation => ExportInitialDirectoryPolicy.Original,
                RevisedLocation => ExportInitialDirectoryPolicy.Revised,
                PreviousLocation => ExportInitialDirectoryPolicy.PreviousLocation,
                _ => ExportInitialDirectoryPolicy.None,
            };
        }
    }
}
