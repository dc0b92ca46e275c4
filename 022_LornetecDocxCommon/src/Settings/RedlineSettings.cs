using System;

namespace Lornetec.Docx.Common.Settings;

/// <summary>
/// Indicates how redlines, also known as revisions, should be displayed in the output
/// document.
/// </summary>
[Serializable]
public sealed record RedlineSettings
{
    /// <summary>
    /// Redline option for how text deletions should be displayed.
    ///
    /// In Microsoft Word, text must have style options specified on it otherwise it will be displayed as normal
    /// text, so this setting must be specified.
    /// </summary>
    public RedlineTextStyle TextDeletion { get; init; } = TextDeletionDefault;

    /// <summary>
    /// Redline option for how text insertions should be displayed.
    ///
    /// In Microsoft Word, text must have style options specified on it otherwise it will be displayed as normal
    /// text, so this setting must be specified.
    /// </summary>
    public RedlineTextStyle TextInsertion { get; init; } = TextInsertionDefault;

    /// <summary>
    /// Redline option for how text moved from should be displayed.
    ///
    /// In Microsoft Word, text must have style options specified on it otherwise it will be displayed as normal
    /// text, so this setting must be specified.
    /// </summary>
    public RedlineTextStyle TextMoveFrom { get; init; } = TextMoveFromDefault;

    /// <summary>
    /// Redline option for how text moved to should be displayed.
    ///
    /// In Microsoft Word, text must have style options specified on it otherwise it will be displayed as normal
    /// text, so this setting must be specified.
    /// </summary>
    public RedlineTextStyle TextMoveTo { get; init; } = TextMoveToDefault;

    /// <summary>
    /// Redline option for changes to table cell with deleted type. This does not apply to
    /// row changes.
    /// </summary>
    public RedlineHighlightStyle CellDelete { get; init; } = RedlineHighlightStyle.From(CellDeleteDefault);

    /// <summary>
    /// Redline option for changes to table cell with inserted type. This does not apply to
    /// row changes.
    /// </summary>
    public RedlineHighlightStyle CellInsert { get; init; } = RedlineHighlightStyle.From(CellInsertDefault);

    /// <summary>
    /// Redline option for changes to table cell with merged type. This does not apply to
    /// row changes.
    /// Highlight color used for marking merged table cells.
    /// </summary>
    public RedlineHighlightStyle CellMerge { get; init; } = RedlineHighlightStyle.From(CellMergeDefault);

    /// <summary>
    /// Redline option for changes to table cell with split type. This does not apply to
    /// row changes.
    /// Highlight color used for marking split table cells.
    /// </summary>
    public RedlineHighlightStyle CellSplit { get; init; } = RedlineHighlightStyle.From(CellSplitDefault);

    /// <summary>
    /// The style to use for revised lines if the settings in the source documents indicate that
    /// the document can contain revised lines.
    /// </summary>
    public RedlineRevisedLineStyle RevisedLine { get; init; } = RevisedLineDefault;

    /// <summary>
    /// Optional width for the revision balloon.
    /// </summary>
    public float? RevisionsBalloonWidth { get; init; }

    /// <summary>
    /// Markings for paragraph change/deletion/movement tracking.
    ///
    /// By default Office will not display any markings on any of these features, with this setting you can instead
    /// enable it to be displayed.
    /// </summary>
    public ParagraphMarkerRevisionOptions ParagraphMarkerOptions { get; init; }

    /// <summary>
    /// Whether hidden text in the compared documents is shown. Enabled by default.
    /// </summary>
    public bool ShowHiddenText { get; init; } = true;

    /// <summary>
    /// These are expression-bodied properties, so every read builds a new style; each
    /// RedlineSettings instance therefore gets its own default objects rather than sharing one.
    /// </summary>
    private static RedlineTextStyle TextDeletionDefault =>
        RedlineTextStyle.From(TextColorPalette.Red, SimpleTextDecoration.Strikethrough);

    /// <summary>
    /// Insertions default to dark blue with a single underline, which ToCompatibilityMode leaves
    /// unchanged.
    /// </summary>
    private static RedlineTextStyle TextInsertionDefault =>
        RedlineTextStyle.From(TextColorPalette.DarkBlue, SimpleTextDecoration.Underline);

    /// <summary>
    /// Moved-from text uses a double strikethrough so it can be told apart from a plain deletion;
    /// compatibility mode reduces it to a single strikethrough, after which only the green colour
    /// separates it from a deletion.
    /// </summary>
    private static RedlineTextStyle TextMoveFromDefault =>
        RedlineTextStyle.From(TextColorPalette.Green, SimpleTextDecoration.DoubleStrikethrough);

    /// <summary>
    /// Moved-to text uses a double underline for the same reason; in compatibility mode it becomes
    /// a single underline, differing from an insertion only by colour.
    /// </summary>
    private static RedlineTextStyle TextMoveToDefault =>
        RedlineTextStyle.From(TextColorPalette.Green, SimpleTextDecoration.DoubleUnderline);

    /// <summary>
    /// Default table cell red-line background color for deleted cells. This does not apply to
    /// row changes.
    ///
    /// In all versions of Lornetec these options were exposed as <see cref="TableCellColorPalette"/>s, so to avoid
    /// breaking compatibility, we will continue using palettes going forward.
    /// </summary>
    public static TableCellColorPalette CellDeleteDefault => TableCellColorPalette.Pink;

    /// <summary>
    /// Default table cell red-line background color for inserted cells. This does not apply to
    /// row changes.
    ///
    /// In all versions of Lornetec these options were exposed as <see cref="TableCellColorPalette"/>s, so to avoid
    /// breaking compatibility, we will continue using palettes going forward.
    /// </summary>
    public static TableCellColorPalette CellInsertDefault => TableCellColorPalette.LightBlue;

    /// <summary>
    /// Default table cell red-line background color for merged cells. This does not apply to
    /// row changes.
    ///
    /// In all versions of Lornetec these options were exposed as <see cref="TableCellColorPalette"/>s, so to avoid
    /// breaking compatibility, we will continue using palettes going forward.
    /// </summary>
    public static TableCellColorPalette CellMergeDefault => TableCellColorPalette.LightOrange;

    /// <summary>
    /// Default table cell red-line background color for split cells. This does not apply to
    /// row changes.
    ///
    /// In all versions of Lornetec these options were exposed as <see cref="TableCellColorPalette"/>s, so to avoid
    /// breaking compatibility, we will continue using palettes going forward.
    /// </summary>
    public static TableCellColorPalette CellSplitDefault => TableCellColorPalette.LightYellow;

    /// <summary>
    /// The mark defaults to None, so no change bar is drawn unless a caller chooses a mark; the
    /// line colour still falls back to grey.
    /// </summary>
    private static RedlineRevisedLineStyle RevisedLineDefault =>
        RedlineRevisedLineStyle.From(WordMarkupRevisedLineMark.None);

    /// <summary>
    /// Creates a default instance of <see cref="RedlineSettings"/> that uses the most current
    /// behaviours.
    /// </summary>
    /// <remarks>
    /// <para>
    /// For stability purposes options can accumulate over time, because specifying these options allow Lornetec to
    /// have a consistent feature set.
    /// </para>
    /// <para>
    /// <b>If you chose to rely on the default by not setting these values,
    /// then options may change when you update to newer versions of Lornetec, on rare occasions. <c>Defaults</c>
    /// allow Lornetec to be more convenient to start with.</b>
    /// </para>
    /// </remarks>
    public static RedlineSettings Default => new();

    /// <summary>
    /// Creates a copy of these settings whose text styles are compatible with Microsoft Word 2010, see
    /// <see cref="RedlineTextStyle.ToCompatibilityMode"/>.
    /// </summary>
    public RedlineSettings ToCompatibilityMode() => this with
    {
        TextDeletion = TextDeletion.ToCompatibilityMode(),
        TextInsertion = TextInsertion.ToCompatibilityMode(),
        TextMoveFrom = TextMoveFrom.ToCompatibilityMode(),
        TextMoveTo = TextMoveTo.ToCompatibilityMode(),
    };
}
