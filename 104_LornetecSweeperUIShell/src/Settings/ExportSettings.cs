/*
 * Declares the export settings, each stored under the "Clean\Export" settings namespace with a
 * fixed default and the Standard tier scope. Each ManagedPolicy attribute gives the resource keys
 * (display name, explanation, optional label and enum items) for presenting that value as an admin
 * policy. The Namespace property hands out the same Registry instance, which
 * CleanShellSettingsExporter reads to export these values and their enforced keys under the
 * "Clean\Export" path.
 */
using System;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Settings;
using Lornetec.Settings.Policy;
using Lornetec.Sweeper.Types.Settings;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// Export configuration. These drive each sweep.
    /// </summary>
    internal static class ExportSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// Static field initializers run in textual order, so Registry must stay above every
        /// setting that calls it; moved below them, it would still be null when those initializers
        /// run.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean\\Export");

        [ManagedPolicy(DisplayNameKey = "ZaldeRex_CustomEmailSubject", ExplainTextKey = "ZaldeRex_CustomEmailSubject_Explain", PresentationLabelKey = "ZaldeRex_CustomEmailSubject_Label", SupportedOn = "ZaldeRex_1_0")]
        public static readonly StringSetting CustomEmailSubject =
            Registry.LoadString(
                "CustomEmailSubject",
                defaultValue: "",
                tierScope: TierScope.Standard);

        [ManagedPolicy(DisplayNameKey = "ZaldeRex_CustomEmailBody", ExplainTextKey = "ZaldeRex_CustomEmailBody_Explain", PresentationLabelKey = "ZaldeRex_CustomEmailBody_Label", SupportedOn = "ZaldeRex_1_0")]
        public static readonly StringSetting CustomEmailBody =
            Registry.LoadString(
                "CustomEmailBody",
                defaultValue: "",
                tierScope: TierScope.Standard);

        /// <summary>
        /// Defaults to List. Converting this value to or from the WebHost DTO goes through
        /// AttachmentSummaryKindExtensions, which throws ArgumentOutOfRangeException for any member
        /// other than None, List or Table.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_EmailAttachmentSummary", ExplainTextKey = "ZaldeRex_EmailAttachmentSummary_Explain", PresentationLabelKey = "ZaldeRex_EmailAttachmentSummary_Label", SupportedOn = "ZaldeRex_1_0", EnumItemKeys = new[] { "ZaldeRex_EmailAttachmentSummary_None", "ZaldeRex_EmailAttachmentSummary_List", "ZaldeRex_EmailAttachmentSummary_Table" })]
        public static readonly EnumSetting<AttachmentSummaryKind> EmailAttachmentSummary =
            Registry.Enum(
                "EmailAttachmentSummary",
                defaultValue: AttachmentSummaryKind.List,
                tierScope: TierScope.Standard);

        [ManagedPolicy(DisplayNameKey = "ZaldeRex_IncludeIndex", ExplainTextKey = "ZaldeRex_IncludeIndex_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting IncludeIndex =
            Registry.Bool(
                "IncludeIndex",
                defaultValue: true,
                tierScope: TierScope.Standard);

        /// <summary>
        /// Like IncludeIndex, this defaults to true.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_IncludeBookmarks", ExplainTextKey = "ZaldeRex_IncludeBookmarks_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting IncludeBookmarks =
            Registry.Bool(
                "IncludeBookmarks",
                defaultValue: true,
                tierScope: TierScope.Standard);

        /// <summary>
        /// The only Boolean in this class that defaults to false.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_IncludePageNumbers", ExplainTextKey = "ZaldeRex_IncludePageNumbers_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting IncludePageNumbers =
            Registry.Bool(
                "IncludePageNumbers",
                defaultValue: false,
                tierScope: TierScope.Standard);

        /// <summary>
        /// The default text holds the literal tokens {page} and {total}; this class only stores the
        /// string and does not expand them.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_PageNumberFormat", ExplainTextKey = "ZaldeRex_PageNumberFormat_Explain", PresentationLabelKey = "ZaldeRex_PageNumberFormat_Label", SupportedOn = "ZaldeRex_1_0")]
        public static readonly StringSetting PageNumberFormat =
            Registry.LoadString(
                "PageNumberFormat",
                defaultValue: "Page {page} of {total}",
                tierScope: TierScope.Standard);

        /// <summary>
        /// Defaults to Right. Converting to or from the DTO goes through
        /// PageNumberPositionKindExtensions, which throws for any value other than Left, Center or
        /// Right.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_PageNumberPosition", ExplainTextKey = "ZaldeRex_PageNumberPosition_Explain", PresentationLabelKey = "ZaldeRex_PageNumberPosition_Label", SupportedOn = "ZaldeRex_1_0", EnumItemKeys = new[] { "ZaldeRex_PageNumberPosition_Left", "ZaldeRex_PageNumberPosition_Center", "ZaldeRex_PageNumberPosition_Right" })]
        public static readonly EnumSetting<PageNumberPositionKind> PageNumberPosition =
            Registry.Enum(
                "PageNumberPosition",
                defaultValue: PageNumberPositionKind.Right,
                tierScope: TierScope.Standard);
    }
}
