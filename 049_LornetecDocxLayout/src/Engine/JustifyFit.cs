using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>A single justify-fit crossing's inputs and verdict.</summary>
internal readonly record struct JustifyFitDecision(
	JustifyFitOutcome Outcome,
	double Overflow,
	double CompressWhitespace,
	double Shortfall,
	double ExpandWhitespace,
	double Cap,
	string LineText,
	string CandidateText)
{
	/// <summary>Natural measure width of <see cref="LineText"/> (line start to its trailing-whitespace end).</summary>
	public double NaturalLineWidth { get; init; }

	/// <summary>Natural measure width of <see cref="CandidateText"/>.</summary>
	public double CandidateWidth { get; init; }

	/// <summary>Justifiable seams in the measured <see cref="LineText"/> seam window: whitespace (compressed or expanded) plus CJK inter-character (compressed only).</summary>
	public double ExactJustifiableWs { get; init; }

	/// <summary>Natural measure trailing whitespace of <see cref="LineText"/>.</summary>
	public double ExactTrailingWs { get; init; }

	/// <summary>Viability measure width of the fitting candidate text.</summary>
	public double MeasureWidth { get; init; }

	/// <summary>Width the overflowing crossing hangs outside the trailing margin. Zero when the crossing does not overflow.</summary>
	public double HangWidth { get; init; }

	/// <summary>The diagnostic overflow-per-whitespace coefficient: <see cref="Overflow"/> over <see cref="CompressWhitespace"/>; infinite when there is no whitespace to compress.</summary>
	public double C => CompressWhitespace > 0 ? Overflow / CompressWhitespace : double.PositiveInfinity;

	/// <summary>The diagnostic expansion-per-whitespace coefficient: <see cref="Shortfall"/> over <see cref="ExpandWhitespace"/>. Zero when there is neither whitespace to expand nor a shortfall; infinite when a shortfall has no whitespace to expand into.</summary>
	public double E => ExpandWhitespace > 0 ? Shortfall / ExpandWhitespace : Shortfall > 0 ? double.PositiveInfinity : 0;
}
