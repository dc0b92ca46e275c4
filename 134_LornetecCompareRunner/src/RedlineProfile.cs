using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Common.Settings;
using Lornetec.Ioc.Tools;
using Orleans;

namespace Lornetec.CompareRunner
{
    /// <summary>
    /// Options for the redline report.
    /// </summary>
    [GenerateSerializer(GenerateFieldIds = GenerateFieldIds.PublicProperties)]
    [AutoProperties]
    public partial record RedlineProfile
    {

        /// <summary>
        /// Used as the initial value of Name, so a profile created without an explicit name is
        /// called "Basic". Changing this constant renames every such profile, and any equality
        /// check against an older profile's name will then fail.
        /// </summary>
        public const string DefaultProfileName = "Basic";

        /// <summary>
        /// Name of the profile
        /// </summary>
        public string Name { get; init; } = DefaultProfileName;

        /// <summary>
        /// Set read only
        /// </summary>
        public bool ReadOnly { get; init; }

        /// <summary>
        /// The comparison granularity to use.
        /// </summary>
        public ComparisonResolution ComparisonResolution { get; init; }

        /// <summary>
        /// Specifies if whitespaces should be ignored and casing of characters should be
        /// compared
        /// </summary>
        public CaseSensitivity CaseSensitivity { get; init; }

        /// <summary>
        /// Controls whether bullets and multilevel numbering should be compared.
        /// </summary>
        [DefaultValue(true)]
        public bool CompareBulletsAndNumberings { get; init; } = true;

        /// <summary>
        /// Controls whether tables should be compared.
        /// </summary>
        [DefaultValue(true)]
        public bool CompareTables { get; init; } = true;

        /// <summary>
        /// Controls whether images should be compared.
        /// </summary>
        [DefaultValue(true)]
        public bool CompareImages { get; init; } = true;

        /// <summary>
        /// Controls whether text boxes should be compared.
        /// </summary>
        [DefaultValue(true)]
        public bool CompareTextBoxes { get; init; } = true;

        /// <summary>
        /// Controls whether headers should be compared
        /// </summary>
        [DefaultValue(true)]
        public bool CompareHeaders { get; init; } = true;

        /// <summary>
        /// Controls whether footers should be compared
        /// </summary>
        [DefaultValue(true)]
        public bool CompareFooters { get; init; } = true;

        /// <summary>
        /// Controls whether coverpage should be compared
        /// </summary>
        [DefaultValue(true)]
        public bool CompareCoverPage { get; init; } = true;

        /// <summary>
        /// Controls whether hidden text should be compared
        /// </summary>
        public bool CompareHiddenText { get; init; }
             
        /// <summary>
        /// Like the other comparison flags, the [DefaultValue(true)] attribute must stay in step
        /// with the "= true" initializer below. The attribute only describes the default to
        /// serializers and designers and does not set it. If the two disagree, an omitted value can
        /// be read back differently from a freshly constructed profile.
        /// </summary>
        [DefaultValue(true)]
        public bool CompareTablesOfContents { get; init; } = true;

        /// <summary>
        /// This defaults to true in the same way as CompareTablesOfContents. Both the attribute and
        /// the initializer have to be changed together.
        /// </summary>
        [DefaultValue(true)]
        public bool CompareWatermarks { get; init; } = true;

        /// <summary>
        /// Specifies if footnotes and endnotes should be compared.
        /// </summary>
        [DefaultValue(true)]
        public bool CompareFootnotesAndEndnotes { get; init; } = true;

        /// <summary>
        /// Specifies if footnote numbering should be compared.
        /// </summary>
        public bool CompareFootnoteNumbering { get; init; }
            
        /// <summary>
        /// Enables style change detection.
        /// </summary>
        [DefaultValue(true)]
        public bool StyleChangesEnabled { get; init; } = true;

        /// <summary>
        /// Controls whether math equations should be processed as a "whole".
        /// </summary>
        [DefaultValue(true)]
        public bool CompareMathEquations { get; init; } = true;

        /// <summary>
        /// Controls whether synthetic text from content controls and complex fields
        /// should be exposed and compared.
        /// </summary>
        public bool FlattenDynamicContent { get; init; }

        /// <summary>
        /// Controls whether changes to quotation should be ignored or not.
        /// </summary>
        [DefaultValue(true)]
        public bool IgnoreChangesToQuotationMarks { get; init; } = true;

        /// <summary>
        /// Controls whether to ignore white space changes in tables.
        /// </summary>
        public bool IgnoreWhitespaceChanges { get; init; }

        /// <summary>
        /// All Runners will have the changes removed then re-added in order to make
        /// their Spans identically model the changes.
        /// </summary>
        /// <remarks>
        /// There should be no user visible changes if this setting is enabled.
        /// </remarks>
        [DefaultValue(true)]
        public bool IgnoreRunnersInChangedPagesOnly { get; init; } = true;

        /// <summary>
        /// If true, identical header/footer changes across multiple pages will be
        /// collapsed into a single entry in the Viewer redline.
        /// </summary>
        public bool DeduplicateHeaderFooterChanges { get; init; }

        /// <summary>
        /// Controls whether to show the redline report
        /// </summary>
        public bool ShowChangesReport { get; init; } = false;

        /// <summary>
        /// Controls what font style types should be compared
        /// </summary>
        [DefaultValue(StyleChangeConfig.TextStyling | StyleChangeConfig.FontChanges)]
        public StyleChangeConfig StyleChangeConfig { get; init; }
            = StyleChangeConfig.TextStyling | StyleChangeConfig.FontChanges;

        /// <summary>
        /// Controls how comments should be displayed in the Viewer redline.
        /// </summary>
        public RedlineCommentOption CommentOption { get; init; }

        /// <summary>
        /// Controls whether previously accepted comments should be preserved.
        /// All trailing comments will have the provided author specified in
        /// <see cref="RedlineComparisonOptions.SetAuthorAs"/>.
        /// </summary>
        public bool PreserveAcceptedComments { get; init; }

        /// <summary>
        /// The default author name specification
        /// </summary>
        public RedlineDefaultAuthorOptions DefaultAuthorOption { get; init; }
            = RedlineDefaultAuthorOptions.LastModified;

        /// <summary>
        /// Custom author name
        /// </summary>
        [DefaultValue("Lornetec")]
        public string DefaultAuthorCustomOptionValue { get; init; } = "Lornetec";

        /// <summary>
        /// The default view mode for the Viewer
        /// </summary>
        public ViewerViewMode DefaultViewMode { get; init; } = ViewerViewMode.Inline;

        /// <summary>
        /// The default page position for the summary page.
        /// </summary>
        public NewPagePosition DefaultSummaryPagePosition { get; init; }

        /// <summary>
        /// The default page position for the cover page.
        /// </summary>
        public NewPagePosition DefaultCoverPagePosition { get; init; }

        /// <summary>
        /// Controls the default track changes behaviour for the Viewer.
        /// </summary>
        public RedlineTrackChangesBehaviour DefaultTrackChangesBehaviour { get; init; }

        /// <summary>
        /// Enable tracking of moves (displayed as ordinary delete+insert pairs)
        /// </summary>
        [DefaultValue(true)]
        public bool MovesEnabled { get; init; } = true;

        /// <summary>
        /// Detect moves into unchanged paragraphs
        /// </summary>
        /// <remarks>
        /// This can produce undesirable moves resulting from coincidental matches.
        /// </remarks>
        [DefaultValue(true)]
        public bool DetectMovesIntoLargerEdits { get; init; } = true;

        /// <summary>
        /// Controls the mark-up that will be shown in track changes.
        /// </summary>
        public RedlineSettings RedlineMarkupScheme { get; init; } = RedlineSettings.Default;

        /// <summary>
        /// Controls how the comparison engine presents changes when one or both files
        /// are presentations (PPTX and they are inserted/deleted shapes.
        /// </summary>
        public PowerPointRedlineSettings PowerPointRedlineSettings { get; init; } = new();

        /// <summary>
        /// Controls how the comparison engine presents changes in Excel spreadsheets.
        /// </summary>
        public ExcelRedlineSettings ExcelRedlineSettings { get; init; } = new();

        /// <summary>
        /// XSTL transform to apply (after standard redline output filename pattern
        /// transform) to determine filename of ZIP entry
        /// </summary>
        public string? FilenameOutputFormat { get; init; }

        /// <summary>
        /// Determines whether comments are shown in three paned reports
        /// </summary>
        public bool ThreePaneShowComments { get; init; }
    }
}
