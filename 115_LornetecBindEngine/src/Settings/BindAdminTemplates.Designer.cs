using System.Resources;

namespace Lornetec.Bind.Engine.Settings
{
    /// <summary>
    ///   Resource keys of the administrative template strings.
    /// </summary>
    public static class BindAdminTemplates
    {
        private static readonly global::System.Resources.ResourceManager resourceMan =
            new ResourceManager("Lornetec.Bind.Engine.Settings.BindAdminTemplates", typeof(BindAdminTemplates).Assembly);

        public const string Category = "Category_LornetecBind";
        public const string SupportedOn = "SupportedOn_LornetecBind_1_0";
        public const string AlwaysOnPatterns = "AlwaysOnPatterns";
        public const string AlwaysOnPatterns_Explain = "AlwaysOnPatterns_Explain";
        public const string DefaultOnPatterns = "DefaultOnPatterns";
        public const string DefaultOnPatterns_Explain = "DefaultOnPatterns_Explain";
        public const string PatternIds_Label = "PatternIds_Label";
        public const string AllowUserDefined = "AllowUserDefined";
        public const string AllowUserDefined_Explain = "AllowUserDefined_Explain";
        public const string DefaultPack = "DefaultPack";
        public const string DefaultPack_Explain = "DefaultPack_Explain";
        public const string DefaultPack_Label = "DefaultPack_Label";
        public const string AllowUpdateInMatter = "AllowUpdateInMatter";
        public const string AllowUpdateInMatter_Explain = "AllowUpdateInMatter_Explain";
        public const string AllowCustomiseInMatter = "AllowCustomiseInMatter";
        public const string AllowCustomiseInMatter_Explain = "AllowCustomiseInMatter_Explain";
        public const string AllowRegex = "AllowRegex";
        public const string AllowRegex_Explain = "AllowRegex_Explain";
        public const string DefaultNumberingStyle = "DefaultNumberingStyle";
        public const string DefaultNumberingStyle_Explain = "DefaultNumberingStyle_Explain";
        public const string DefaultNumberingStyle_Label = "DefaultNumberingStyle_Label";
        public const string SuggestionsEnabled = "SuggestionsEnabled";
        public const string SuggestionsEnabled_Explain = "SuggestionsEnabled_Explain";
        public const string IntakeIncludeSubfolders = "IntakeIncludeSubfolders";
        public const string IntakeIncludeSubfolders_Explain = "IntakeIncludeSubfolders_Explain";
        public const string IntakeFileTypes = "IntakeFileTypes";
        public const string IntakeFileTypes_Explain = "IntakeFileTypes_Explain";
        public const string IntakeFileTypes_Label = "IntakeFileTypes_Label";
        public const string ImanageServerUrl = "ImanageServerUrl";
        public const string ImanageServerUrl_Explain = "ImanageServerUrl_Explain";
        public const string ImanageServerUrl_Label = "ImanageServerUrl_Label";
        public const string AdminRulePacks = "AdminRulePacks";
        public const string AdminRulePacks_Explain = "AdminRulePacks_Explain";
        public const string AdminPatterns = "AdminPatterns";
        public const string AdminPatterns_Explain = "AdminPatterns_Explain";
        public const string AdminCollection_Label = "AdminCollection_Label";
        public const string LibraryLocation = "LibraryLocation";
        public const string LibraryLocation_Explain = "LibraryLocation_Explain";
        public const string LibraryLocation_Label = "LibraryLocation_Label";
        public const string ProductKey = "ProductKey";
        public const string ProductKey_Explain = "ProductKey_Explain";
        public const string ProductKey_Label = "ProductKey_Label";
        public const string TelemetryUsage = "TelemetryUsage";
        public const string TelemetryUsage_Explain = "TelemetryUsage_Explain";
        public const string TelemetryErrorReports = "TelemetryErrorReports";
        public const string TelemetryErrorReports_Explain = "TelemetryErrorReports_Explain";
        public const string TelemetryAcknowledged = "TelemetryAcknowledged";
        public const string TelemetryAcknowledged_Explain = "TelemetryAcknowledged_Explain";
        public const string TermsAccepted = "TermsAccepted";
        public const string TermsAccepted_Explain = "TermsAccepted_Explain";

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                return resourceMan;
            }
        }
    }
}
