namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Outermost-first root chain of <see cref="HtmlDivBox"/> extents: the
/// <c>w:div</c> ancestors of one paragraph, one box per division
/// (<see cref="HtmlDivResolution.PreBodyChain"/>, then every
/// <c>HtmlDiv</c> on the enclosing wrapping frame when the paragraph is
/// not itself framed, then its own
/// <see cref="HtmlDivResolution.Chain"/>).
/// <see cref="LeftSum"/> — each division adds its OWN
/// <c>div Left + mar Left</c> — and <see cref="RightSum"/> — each adds
/// its own <c>div Right + mar Right</c> — are the per-level sums every
/// walk in <c>ParagraphRenderer</c> consumes. Summation order is the
/// sole reproducibility contract; see the sum-order note on
/// <see cref="WordWrap.ParagraphRenderer.HtmlDivPaddingLeftPointsFromCalibration"/>.
/// </summary>
internal sealed record HtmlDivPath(IReadOnlyList<HtmlDivBox> Boxes)
{
	/// <summary>
	/// The per-level left sum the renderer's
	/// <c>HtmlDivPaddingLeftPointsFromCalibration</c>,
	/// <c>CollectHtmlDivBoxes</c>, and
	/// <c>FindWrappingWord2003FrameForContainer</c> walks share: the
	/// outermost division's left, then every inner division's left, each
	/// added in order.
	/// </summary>
	public double LeftSum => Boxes.Sum(static box => box.Left);

	/// <summary>
	/// The per-level right sum the renderer's
	/// <c>HtmlDivPaddingRightPointsFromCalibration</c> and
	/// <c>CollectHtmlDivBoxes</c> walks share, summed in the same order as
	/// <see cref="LeftSum"/>.
	/// </summary>
	public double RightSum => Boxes.Sum(static box => box.Right);
}
