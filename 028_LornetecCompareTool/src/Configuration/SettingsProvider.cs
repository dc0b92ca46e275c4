/*
 * Converts two settings enums to the labels shown in the settings UI and parses those labels back.
 * Both directions use switch expressions and never throw on unknown input. A summary policy with
 * no case gets the expanded label, and an unrecognized label parses to ShowExpanded. A start
 * option with no case reads "Not start with Windows", and an unrecognized label parses to
 * NotStart. Each label produced for a listed value parses back to that same value.
 */
using Lornetec.CompareTool.Exporters;

namespace Lornetec.CompareTool.Configuration
{
    public static class CompareWindowSummaryPolicyHelper
    {
        /// <summary>
        /// The hidden label is a shared constant, but the other labels are literals repeated in
        /// both methods, so they must be edited in both places together.
        /// </summary>
        private const string Hidden = "No summary bar shown in the Compare Window";

        public static string ToFriendlyString(this CompareWindowSummaryPolicy policy)
        {
            return policy switch
            {
                CompareWindowSummaryPolicy.ShowCollapsed => "Summary bar shown in the Compare Window (collapsed)",
                CompareWindowSummaryPolicy.Hidden => Hidden,
                CompareWindowSummaryPolicy.ShowExpanded => "Summary bar shown in the Compare Window",
                CompareWindowSummaryPolicy.RememberBetweenSessions =>
                    "Remember summary bar state between sessions",
                _ => "Summary bar shown in the Compare Window"
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so for example "summary bar shown in the compare
        /// window" falls to the default and returns ShowExpanded.
        /// </summary>
        public static CompareWindowSummaryPolicy FromFriendlyString(string friendlyString) =>
            friendlyString switch
            {
                Hidden => CompareWindowSummaryPolicy.Hidden,
                "Summary bar shown in the Compare Window (collapsed)" => CompareWindowSummaryPolicy.ShowCollapsed,
                "Summary bar shown in the Compare Window" => CompareWindowSummaryPolicy.ShowExpanded,
                "Remember summary bar state between sessions" =>
                    CompareWindowSummaryPolicy.RememberBetweenSessions,
                _ => CompareWindowSummaryPolicy.ShowExpanded,
            };
    }

    public static class WindowsStartOnStartupOptionsHelper
    {
        public static string ToFriendlyString(this WindowsStartOnStartupOptions policy)
        {
            return policy switch
            {
                WindowsStartOnStartupOptions.Start => "Start automatically",
                WindowsStartOnStartupOptions.Silent => "Silent start",
                _ => "Not start with Windows"
            };
        }

        /// <summary>
        /// For example, "silent start" in lower case matches no case and yields NotStart.
        /// </summary>
        public static WindowsStartOnStartupOptions FromFriendlyString(string friendlyString)
            => friendlyString switch
            {
                "Silent start" => WindowsStartOnStartupOptions.Silent,
                "Start automatically" => WindowsStartOnStartupOptions.Start,
                _ => WindowsStartOnStartupOptions.NotStart,
            };
    }
}
