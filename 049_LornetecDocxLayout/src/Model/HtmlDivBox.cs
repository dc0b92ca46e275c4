namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// One <c>w:div</c> extent <c>(Left, Right, Top, Bottom)</c> — the unit
/// of <see cref="WordWrap.ParagraphRenderer.HtmlDivPaddingLeftPointsFromCalibration"/>'s
/// per-level left-sum and
/// <see cref="WordWrap.ParagraphRenderer.HtmlDivPaddingRightPointsFromCalibration"/>'s
/// per-level right-sum. Every division walk in
/// <c>ParagraphRenderer</c> — the div-box collection
/// (<c>CollectHtmlDivBoxes</c>), the wrapping-frame lookup
/// (<c>FindWrappingWord2003FrameForContainer</c>), and the per-paragraph
/// resolution (<c>ResolveHtmlDivGeometry</c>) — folds these
/// <see cref="HtmlDivPath"/> shapes, so the four <c>w:div</c> measures
/// can only be summed one way in lockstep. <see cref="Id"/> is the
/// division's identity (<c>w:divId</c> value, or
/// <see cref="DocxParser.AnchoredFramePreBody.HtmlDivIdSentinel"/> for a
/// pre-body frame) and never feeds the sums.
/// </summary>
internal sealed record HtmlDivBox(
	string Id,
	double Left,
	double Right,
	double Top,
	double Bottom);
