using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Models one anchored comment: a run-level vertical bracket at the main-column edge spanning the anchored text.
/// </summary>
/// <param name="CommentId">The comment's id, echoed from <see cref="Lornetec.Docx.Layout.Model.CommentRangeStart" />.</param>
/// <param name="X">The bracket's x, in page points.</param>
/// <param name="Top">The top edge, in page points, the first fragment of the first <see cref="Lornetec.Docx.Layout.Model.CommentRangeStart" />.</param>
/// <param name="Bottom">The bottom edge, the last fragment of the last <see cref="Lornetec.Docx.Layout.Model.CommentRangeStart" />.</param>
/// <param name="Opening"><see langword="true" /> for <c>{</c>, <see langword="false" /> for <c>}</c>.</param>
/// <param name="Color">The author's INK, <c>0 0 0</c> when unknown. <c>[Compat]</c> decoded: the stroke is the author's color; BUNDLED came from the rendered PDF alone.</param>
/// <param name="ThicknessPoints">The stroke width, <c>[Compat]</c>, 0.5 pt (bundled: 0.48).</param>
public sealed record CommentRangeBracket(string CommentId, double X, double Top, double Bottom, bool Opening, ColorRgb Color, double ThicknessPoints);

/// <summary>
/// Models one anchored comment's connector, the dashed line from its bracket to the left balloon, or <see langword="null" />
/// when the balloon was not shown (a panel-deleted comment, a resolved one with <see cref="CommentMarkupOptions.IncludeResolved" /> off)
/// and no balloon when its box is empty. ACROBAT holds a dashed straight line at the bracket's top, around the
/// balloon's edge. WORD holds one angular lead from the same source, its most comments into the panel, around the balloon's edge. The
/// nearest page edge cannot locate the panel: the gutter widens with the longest balloon.
/// </summary>
/// <param name="CommentId">The comment's id.</param>
/// <param name="Points">The connector's points, source first, balloon last.</param>
/// <param name="Color">The comment line's color, <c>[Compat]</c> as <see cref="CommentRangeBracket.Color" /> (the bundled pair bracket studies: <c>0.55</c> to <c>0.57</c> gray).</param>
/// <param name="ThicknessPoints">The comment line's width, <c>[Compat]</c> 0.5 pt as <see cref="CommentRangeBracket.ThicknessPoints" />.</param>
/// <param name="DashLength">The length of a dash in a dash/space repeat, <c>[Compat]</c> 4.6 pt: measured 4.33 pt on the bundled fixtures.</param>
public sealed record CommentConnector(string CommentId, IReadOnlyList<LayoutPoint> Points, ColorRgb Color, double ThicknessPoints, double DashLength);

/// <summary>
/// The markup policy's options, reconstructed <c>[Compat]</c> against the bundled studies: panel width from the balloons' typed spans
/// (81.85 x on pair-19, 84.6 on pair-20, 80.7 on the no-marker colour studies, stable after its longest phrase enters the band; out of
/// range text wraps in a narrower panel), disabling the connector, or resolved comments entirely. <i>[Compat]:</i>
/// Word's own panel files the author's <c>w15:person</c> as a second band, before the date; the bundled fixtures have none, so the base
/// band is inferred from what rendering showed.
/// </summary>
public sealed record CommentMarkupOptions
{
	/// <summary>Word's minimum panel width when there are comments, in points.</summary>
	public const double MinimumPanelWidthPoints = 72d;

	/// <summary>Word's default options.</summary>
	public static CommentMarkupOptions WordDefault { get; } = new();

	/// <summary>The panel width, in points; Word's minimum when there are comments.</summary>
	public double PanelWidthPoints { get; init; } = MinimumPanelWidthPoints;

	/// <summary>Whether connectors are drawn from the brackets to their balloons.</summary>
	public bool ConnectingLines { get; init; } = true;

	/// <summary>WORD keeps a resolved comment (pair-21), and Acrobat's sidecar is the same.</summary>
	public bool IncludeResolved { get; init; } = true;

	/// <summary>The property band and formatting balloons. Off: no formatting balloons and no property band.</summary>
	public bool FormattingBalloons { get; init; } = true;
}

// CommentMarkupPolicy (no caller) is written against another version of the model (DocumentModel.Body/Comments,
// ParagraphModel.Runs/MarkParagraph, Insertion, Deletion, FormattingChange declared nowhere), so it is not compiled.
#if COMMENT_MARKUP_POLICY_OTHER_MODEL
/// <summary>
/// The default policy's <see cref="CommentRangeBracket" />s and <see cref="CommentConnector" />s for one page, in the document's comment document order,
/// derived from the main column and the <see cref="Lornetec.Docx.Layout.Model.CommentModel.Comments" /> part.
/// </summary>
internal static class CommentMarkupPolicy
{
	/// <summary>
	/// Horizontal space, in points, between the main column's right edge and the balloon panel;
	/// Scale subtracts it once per page.
	/// </summary>
	internal const double PanelGap = 7.06;

	/// <summary>
	/// The panel shows when any comment survives the resolved filter, or when any body paragraph
	/// carries a tracked insertion, deletion or move, in its runs, its own mark, or its style's
	/// mark revision. With IncludeResolved off and every comment marked done, only revisions can
	/// still open the panel.
	/// </summary>
	public static bool ShowsPanel(DocumentModel document, CommentMarkupOptions options) => document.Comments.Comments.Any(c => options.IncludeResolved || c.Done != true)
	|| document.Body.ContentBlocks.Any(b => b is ParagraphModel p
	&& ( p.Runs.Any(i => i is Insertion || i is Deletion)
	|| p.MarkParagraph.IsInsertion
	|| p.MarkParagraph.IsDeletion
	|| p.MarkParagraph.MoveFrom
	|| p.MarkParagraph.MoveTo
		|| ( p.Style?.ParagraphMarkRevision is not null && ( p.Style.ParagraphMarkRevision.MoveFrom || p.Style.ParagraphMarkRevision.MoveTo || p.Style.ParagraphMarkRevision.Change == RunRevisionKind.Insert || p.Style.ParagraphMarkRevision.Change == RunRevisionKind.Delete ) ) ) );

	/// <summary>
	/// Whether the document holds any tracked formatting change: rPrChange, pPrChange, or sectPrChange.
	/// </summary>
	internal static bool HasFormattingChange(DocumentModel document)
	{
		// The final section's formatting change is appended to the body sections', so a change
		// recorded only on the document's last sectPr still counts.
		return document.Body.Sections.Select(s => s.FormattingChange).Append(document.FinalSection.FormattingChange).Any(f => f is not null)
		|| document.Body.ContentBlocks.OfType<ParagraphModel>().Any(p => p.MarkParagraph.Formatting is not null || p.SectionFormatting is not null || p.Runs.Any(i => i is FormattingChange));
	}

	/// <summary>
	/// One page's comment markup.
	/// </summary>
	/// <param name="setup">The page's <see cref="PageSetup" />.</param>
	/// <param name="options">The <see cref="CommentMarkupOptions" />.</param>
	/// <returns>The page's <see cref="CommentMarkup" />.</returns>
	public static CommentMarkup ForPage(PageSetup setup, CommentMarkupOptions options) => new([], [], []);

	/// <summary>
	/// Word fits the longest balloon to the panel's writable width, 572.75 = 612.15 - 39.4. Pair-20 against pair-17 (neither has a gutter, so their panels fell where Acrobat's right gap was): pair-20's whole column is 417.15, of which 81.85 was its unchanged balloon, a 335.3 comment column; pair-17's column is 411.95, a 330.1 comment column.
	/// </summary>
	internal static double Scale(double width, double marginRight, double panelWidth) => width - System.Math.Max(LayoutUnits.Points(1.1), 15d - marginRight) - PanelGap - panelWidth;
}
#endif
