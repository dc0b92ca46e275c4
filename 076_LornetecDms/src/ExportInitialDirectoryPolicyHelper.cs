/*
 * Converts ExportInitialDirectoryPolicy values to display labels and back; each label in
 * FromFriendlyString must match ToFriendlyString character for character for the round trip to
 * work.
 */
namespace Lornetec.Dms
{
    public static class ExportInitialDirectoryPolicyHelper
    {
        public static string ToFriendlyString(this ExportInitialDirectoryPolicy policy)
        {
            switch (policy)
            {
                case ExportInitialDirectoryPolicy.Older:
                    return "Older file path location";
                case ExportInitialDirectoryPolicy.Newer:
                    return "Newer file path location";
                case ExportInitialDirectoryPolicy.PreviousLocation:
                    return "Previously used location while saving";
            }

            // None and any value without a case reach this label, which FromFriendlyString does
            // not list, so it maps back to None.
            return "Default (My Documents from Windows)";
        }

        public static ExportInitialDirectoryPolicy FromFriendlyString(string friendlyString)
        {
            // Matching is exact and case-sensitive; a null or unmatched string falls through to
            // None.
            switch (friendlyString)
            {
                case "Older file path location": return ExportInitialDirectoryPolicy.Older;
                case "Newer file path location": return ExportInitialDirectoryPolicy.Newer;
                case "Previously used location while saving": return ExportInitialDirectoryPolicy.PreviousLocation;
            }

            return ExportInitialDirectoryPolicy.None;
        }
    }
}
