/*
 * Learns, per font, how wide the gap between adjacent glyphs must be, relative to font size,
 * before it counts as a word space. AnalyzeCharacterGaps must run first. It samples gaps from each
 * line, then turns each font's samples into a cutoff by finding a minimum of a kernel density near
 * 0.25. GetWhiteSpaceCutoff then scales that cutoff by the character's font size.
 */
using System.Linq;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Stats;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets;

public class CharacterGapAnalyser
{
	/// <summary>
	/// Cutoffs in font-size units. Only fonts with more than 20 samples get an entry.
	/// </summary>
	private readonly Dictionary<int, double> whiteSpaceCutoffsByFontId;
	private readonly DefaultDictionary<int, List<double>> relativeWhiteSpaceWidthsByFontId;

	public CharacterGapAnalyser()
	{
		this.relativeWhiteSpaceWidthsByFontId =
			new DefaultDictionary<int, List<double>>(_ => new List<double>(100));

		this.whiteSpaceCutoffsByFontId = new Dictionary<int, double>();
	}

	public void AnalyzeCharacterGaps(IEnumerable<LineBucket> lineBuckets)
	{
		foreach (LineBucket b in lineBuckets)
		{
			AnalyzeLineTiplewise(b.TextCharacters().ToList());
		}

		foreach ((int fontId, List<double> relativeWhiteSpaceWidths) in
				 relativeWhiteSpaceWidthsByFontId.Where(kv => kv.Value.Count > 20))
		{
			// A density with no local minimum in the search range yields null, so the cutoff falls
			// back to 0.25.
			this.whiteSpaceCutoffsByFontId[fontId] =
				GetKdeEstimate(relativeWhiteSpaceWidths, 0.25) ?? 0.25;
		}
	}

	/// <summary>
	/// Returns null for fonts without a cutoff, which includes every font before
	/// AnalyzeCharacterGaps has run. Example: a cutoff of 0.2 at font size 12 gives 2.4.
	/// </summary>
	public double? GetWhiteSpaceCutoff(PDFiumDocument.TextCharacter textCharacter)
	{
		if (whiteSpaceCutoffsByFontId.TryGetValue(textCharacter.FontSettings.FontId, out double cutoff))
			return cutoff * textCharacter.FontSettings.FontSize;

		return null;
	}

	public static double? GetKdeEstimate(ICollection<double> gaps, double initialGuess)
	{
		Func<double, double> density =
			KernelDensity.GetApproxProportionalDensity(gaps);

		// Searches in steps of 0.05 between -0.5 and 2 times the guess. For 0.25 that is -0.125 to
		// 0.5.
		return FindSubsequentZeroDerivativesAndLocalMinimum(
				   density,
				   initialGuess,
				   0.05,
				   -0.5 * initialGuess,
				   2.0 * initialGuess);
	}

	private void AnalyzeLineTiplewise(IEnumerable<PDFiumDocument.TextCharacter> characters)
	{
		foreach ((PDFiumDocument.TextCharacter character,
				  PDFiumDocument.TextCharacter maybeWhitespace,
				  PDFiumDocument.TextCharacter nextCharacter) in
				 characters.SelectTriplewise())
		{
			if (character.FontSettings.Descriptor?.IsItalic ?? false)
				continue;

			if (character.IsWhitespace())
				continue;

			FontSettings characterFontSettings = character.FontSettings;

			// The gap is measured to the next visible glyph, so a single space between two letters
			// is stepped over.
			PDFiumDocument.TextCharacter nonWhiteSpaceCharacter =
				maybeWhitespace.IsWhitespace() ? nextCharacter : maybeWhitespace;

			if (characterFontSettings.FontId != nonWhiteSpaceCharacter.FontSettings.FontId)
				continue;

			if (characterFontSettings.FontId == -1)
				continue;

			if (this.relativeWhiteSpaceWidthsByFontId[characterFontSettings.FontId].Count >= 300)
				continue;

			// Example: a left edge of 110, a right edge of 100 and font size 10 give 1.0, the
			// largest width that is kept.
			float relativeWidth = (nonWhiteSpaceCharacter.UntransformedRectangle.Left -
								   character.UntransformedRectangle.Right) /
								  characterFontSettings.FontSize;

			if (relativeWidth is not (>= -0.125f and <= 1.0f))
				continue;

			relativeWhiteSpaceWidthsByFontId[characterFontSettings.FontId].Add(relativeWidth);
		}
	}

	private static double? FindSubsequentZeroDerivativesAndLocalMinimum(
		Func<double, double> fun,
		double arg,
		double d,
		double min,
		double max)
	{
		double fLeft = fun(arg - d);
		double fArg = fun(arg);
		double fRight = fun(arg + d);

		// The guess is already the lowest of its three samples, so it is only refined within one
		// step.
		if (fLeft > fArg && fRight > fArg)
		{
			return Simplex.ArgMin(fun, arg - d, arg + d, 0.01, 20);
		}

		double? minimumLeft = null;
		double previousX = arg;
		double previousF = fArg;
		double currentF = fLeft;
		double x = arg - d;

		while (x > min)
		{
			double outerX = previousX;
			double outerF = previousF;
			previousX = x;
			previousF = currentF;

			x -= d;
			currentF = fun(x);

			// Stops once the middle sample is no higher than either neighbour, which brackets a
			// minimum between x and outerX.
			if (!(outerF < previousF) && !(currentF < previousF))
			{
				minimumLeft = Simplex.ArgMin(fun, x, outerX, 0.01, 20);
				break;
			}
		}

		double? minimumRight = null;
		previousX = arg;
		previousF = fArg;
		currentF = fRight;
		x = arg + d;

		while (x < max)
		{
			double outerX = previousX;
			double outerF = previousF;
			previousX = x;
			previousF = currentF;

			x += d;
			currentF = fun(x);

			if (!(outerF < previousF) && !(previousF > currentF))
			{
				minimumRight = Simplex.ArgMin(fun, outerX, x, 0.01, 20);
				break;
			}
		}

		if (!minimumLeft.HasValue)
			return minimumRight;

		if (!minimumRight.HasValue)
			return minimumLeft;

		// When both walks find a minimum, the one nearer the guess wins, and equal distances go to
		// the right.
		return Math.Abs(minimumLeft.Value - arg) < Math.Abs(minimumRight.Value - arg)
				   ? minimumLeft
				   : minimumRight;
	}
}
