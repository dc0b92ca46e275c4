using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Lays comment balloons out down the right panel and marks each one's anchored text with a
/// highlight and brackets.
/// </summary>
internal static class CommentBalloonResolver
{
    /// <summary>
    /// The gap on the panel's left side is roughly twelve times the right-side gap, so the balloon
    /// sits well off the page text and close to the panel's outer edge.
    /// </summary>
    internal const double BalloonLeftGap = 30.9;
    internal const double BalloonRightGap = 2.6;
    internal const double CornerRadius = 3.0;
    internal const double BorderWidth = 0.51;
    internal const double TextInset = 4.49;
    internal const double TopPadding = 2.27;
    internal const double BottomPadding = 2.17;
    internal const double TextClipInset = 2.24;
    internal const double ConnectorElbowGap = 4.4;
    internal const double ConnectorBalloonDrop = 6.0;
    /// <summary>
    /// This has the same value as TruncationStrokePaper but is a separate constant, so either can
    /// change without moving the other.
    /// </summary>
    internal const double HairlinePaper = 0.14;
    /// <summary>
    /// The opening offset is negative and the closing offset positive. Keep the signs when tuning,
    /// or the two brackets move to the same side.
    /// </summary>
    internal const double OpeningBracketOffset = -0.22;
    internal const double ClosingBracketOffset = 0.28;
    /// <summary>
    /// This gap applies only to point comments, where both brackets stand at a single X position.
    /// </summary>
    internal const double PointBracketGap = 0.36;
    /// <summary>
    /// This value is negative, unlike the other stack gaps. Do not take its absolute value.
    /// </summary>
    internal const double StackTopGap = -2.5;
    internal const double StackBottomGap = 2.1;
    internal const double StackGap = 1.07;
    /// <summary>
    /// The stacking constants are plain doubles with no enforced range. Only StackTopGap is meant
    /// to be below zero.
    /// </summary>
    internal const double StackShareSlack = 5.6;
    internal const double TruncationBaselineRise = 2.06;
    internal const double TruncationTopPad = 0.05;
    internal const double TruncationCornerRadius = 2.25;
    /// <summary>
    /// This has the same value as HairlinePaper but is kept separate, so the truncation mark's
    /// stroke can be tuned on its own.
    /// </summary>
    internal const double TruncationStrokePaper = 0.14;
    /// <summary>
    /// This is three ASCII periods, not the single Unicode ellipsis character. Swapping one for the
    /// other changes both the string's length and the glyphs drawn.
    /// </summary>
    internal const string TruncationText = "...";
    /// <summary>
    /// Together with LabelSuffix, this frames the label in square brackets.
    /// </summary>
    internal const string LabelPrefix = "Commented [";
    /// <summary>
    /// The suffix ends in a space, so whatever follows the label starts one space after the colon.
    /// </summary>
    internal const string LabelSuffix = "]: ";

    // --------------------------------------------------------------------------------------
    // stacking
    // --------------------------------------------------------------------------------------

    /// <summary>
    /// Positions balloons top-down given each one's desired top and height, within the band
    /// between <paramref name="topLimit"/> and <paramref name="bottomLimit"/>.
    /// </summary>
    /// <param name="fitHeight">Optional measurer: the height entry <c>i</c> fits in under a given
    /// limit.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static BalloonPlacement[] Stack(
        IReadOnlyList<double> desiredTops, IReadOnlyList<double> heights, double topLimit,
        double bottomLimit, Func<int, double, double>? fitHeight = null) => null!;

    /// <summary>The width of the text column inside a balloon panel of the given width.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static double InnerWidth(double panelWidth) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string LabelText(string label) => null!;

    /// <summary>The outcome of fitting a group of balloons into a vertical band.</summary>
    internal readonly record struct BalloonPlacement(double Top, double Height, bool Truncated);

    /// <summary>The highlights and brackets collected for one page.</summary>
    internal sealed class PageMarks
    {
        /// <summary>
        /// This is get-only and starts empty, so callers add to the page's list and cannot replace
        /// it.
        /// </summary>
        public List<CommentRangeHighlight> Highlights { get; } = new();

        /// <summary>
        /// This is get-only and starts empty, like Highlights. Brackets for the page are appended
        /// here.
        /// </summary>
        public List<CommentRangeBracket> Brackets { get; } = new();
    }

    /// <summary>A comment range that has started but not yet ended.</summary>
    private sealed record OpenRange(LineFrame Line, double X, bool Deleted);

    /// <summary>Fitted-band carrier shared by <see cref="Apply"/> and <see cref="PlaceBalloon"/>.</summary>
    private readonly record struct MeasuredBalloon(
        IReadOnlyList<DocumentBlock> Content,
        double FirstTopOffset,
        double Height,
        IReadOnlyList<double> LineCuts)
    {
        /// <summary>
        /// The height this balloon rests at once the panel's text column reaches
        /// <paramref name="max"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double FitHeight(double max) => 0;
    }

    /// <summary>
    /// Resolves marks to geometry on each page: one balloon per comment, plus a highlight behind
    /// each commented stretch of its anchor row.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Apply(
        List<PageFrame> pages, IReadOnlyList<PendingPage> pending,
        CommentMarkupOptions markupOptions, IBlockFlow flow, LayoutOptions options, LayoutContext ctx) { }

    /// <summary>
    /// Hangs a reply's highlights and brackets on its root's balloon when the root is shown too.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AttachRepliesToTheirRoots(
        PageMarks[] perPage, Dictionary<string, Comment> shown, CommentCollection comments,
        Dictionary<string, (int Page, LineFrame Line, double Width, double Left, int Rank)> balloonAnchor) { }

    // --------------------------------------------------------------------------------------
    // mark collection
    // --------------------------------------------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static LayoutPoint ToPaper(CommentMarkup markup, double x, double y) => default;

    /// <summary>
    /// Reads one line's comment pieces into the page's highlight / bracket lists, keeping the open-
    /// range bookkeeping across lines and pages.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ProcessLine(
        int page, LineFrame line, PageMarks marks, Dictionary<string, Comment> shown, CommentCollection comments,
        Dictionary<string, OpenRange> open, HashSet<string> closed,
        Dictionary<string, (int Page, LineFrame Line, double Width, double Left, int Rank)> balloonAnchor,
        HashSet<string> deleted, LayoutContext ctx) { }

    /// <summary>A comment's in-row stretches: its text pieces sliced to the row.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static List<(double From, double To)> Fragments(
        IReadOnlyList<LineCommentPiece> pieces, int from, int to) => null!;

    /// <summary>The X a row's opening or closing bracket anchors to.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double BracketX(
        IReadOnlyList<LineCommentPiece> pieces, int offset, double x, bool opening) => 0;

    /// <summary>Keeps a balloon's anchor row per comment.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SetBalloonAnchor(
        Dictionary<string, (int Page, LineFrame Line, double Width, double Left, int Rank)> balloonAnchor,
        string id, int page, LineFrame line, double x, double bottom, int rank) { }

    /// <summary>Adds a highlight behind a commented stretch of a line.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddHighlight(
        PageMarks marks, string id, LineFrame line, double from, double to, double top, double bottom,
        ColorRgb fill) { }

    /// <summary>Adds an opening or closing bracket for a comment range.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddBracket(
        PageMarks marks, string id, double x, double top, double bottom, bool opening,
        ColorRgb stroke) { }

    /// <summary>Adds the brackets framing a "point" comment at one X position.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddPointBrackets(
        PageMarks marks, string id, double x, double top, double bottom, ColorRgb stroke) { }

    // --------------------------------------------------------------------------------------
    // balloon fit
    // --------------------------------------------------------------------------------------

    /// <summary>A row's text band between <paramref name="from"/> and <paramref name="to"/>, top to bottom.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static (double Top, double Bottom) TextBand(LineFrame line, double from, double to, LayoutContext ctx) => default;

    /// <summary>The largest value that fits under <paramref name="max"/> and sits at some measured cut.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static double FitToCuts(IReadOnlyList<double> cuts, double height, double max) => 0;

    /// <summary>Clips a balloon box to the panel's text column.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static LayoutRect TextClipOf(LayoutRect box) => default;

    /// <summary>The truncation mark at a shortened balloon's bottom edge, or null.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static CommentTruncationMark? TruncationMarkFor(
        LayoutRect balloon, CommentCollection comments, IBlockFlow flow, LayoutOptions options,
        LayoutContext ctx) => null;

    // --------------------------------------------------------------------------------------
    // balloon text
    // --------------------------------------------------------------------------------------

    /// <summary>Measures a balloon's content laid out in the panel.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static MeasuredBalloon MeasureBalloon(
        IReadOnlyList<DocumentBlock> content, double left, double panelWidth, IBlockFlow flow,
        LayoutOptions options, LayoutContext ctx) => default;

    /// <summary>Places a balloon's content at its top edge inside the panel.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IReadOnlyList<BlockFrame> PlaceBalloon(
        MeasuredBalloon balloon, double left, double top, double panelWidth, IBlockFlow flow,
        LayoutOptions options, LayoutContext ctx) => null!;

    /// <summary>Lays <paramref name="content"/> out in the balloon's column.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IReadOnlyList<BlockFrame> FlowBalloon(
        IReadOnlyList<DocumentBlock> content, double left, double y, double panelWidth,
        IBlockFlow flow, LayoutOptions options, LayoutContext ctx) => null!;

    /// <summary>Lays <paramref name="content"/> out at <paramref name="x"/>/<paramref name="y"/>.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IReadOnlyList<BlockFrame> FlowAt(
        IReadOnlyList<DocumentBlock> content, double x, double y, double width, IBlockFlow flow,
        LayoutOptions options, LayoutContext ctx) => null!;

    /// <summary>The blocks a comment's balloon shows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static IReadOnlyList<DocumentBlock> BalloonContent(
        Comment comment, CommentCollection comments, LayoutContext ctx) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool HasLineContent(Inline inline) => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double MarkDescent(ParagraphModel paragraph, LayoutContext ctx) => 0;

    /// <summary>The balloon copy's paragraph properties.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ParagraphProperties? BalloonParagraphProperties(ParagraphProperties properties) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ParagraphModel ForceParagraph(ParagraphModel paragraph, double size, bool resolved) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static DocumentBlock ForceBlock(DocumentBlock block, double size, bool resolved) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Inline ForceInline(Inline inline, double size, bool resolved) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static RunProperties Force(RunProperties properties, double size, bool resolved) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static RunProperties Ink(RunProperties properties, bool resolved) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static TextFillPaint? WashFill(TextFillPaint? fill) => null!;

    /// <summary>Each page's lines in document order.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IEnumerable<(int Page, LineFrame Line)> LinesInDocumentOrder(
        IReadOnlyList<PageFrame> pages, DocumentModel document) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Dictionary<NodeId, int> ParagraphOrder(DocumentModel document) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IEnumerable<(DocumentBlock Block, LineFrame Line)> Lines(PageFrame page) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IEnumerable<(DocumentBlock Block, LineFrame Line)> BlockLines(IEnumerable<BlockFrame> blocks) => null!;
}
