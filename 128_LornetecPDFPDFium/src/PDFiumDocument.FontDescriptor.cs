/*
 * Builds descriptors for the fonts used on a PDFium text page, with value equality by name,
 * boldness and slant. FromFontId reads the extended metrics and picks a display name by scoring
 * several string properties. It derives a family name by stripping vendor, subset and style
 * suffixes. It measures ascent and descent from sample glyph boxes, with fixed fallbacks. Family
 * names are cached in a static map that all instances share, keyed by the chosen font name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec.PDF.Common;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFium
{
	public partial class PDFiumDocument
	{
		/// <summary>
		///     Describes a font found in PDF.
		/// </summary>
		/// <remarks>
		///     Descriptor represents only amount of fount required for our purposes.
		///     PDFium project provides much more fonts information via <see cref="API.FPDF_EXT_FONT_METRICS" /> type.
		/// </remarks>
		public partial class FontDescriptor : IEquatable<FontDescriptor>
		{
			/// <summary>
			/// Fallbacks used when there is no font handle, or when the sampled glyph box is
			/// missing or has a zero edge; CreateForTesting uses them as well.
			/// </summary>
			private const int DefaultAscent = 750;
			private const int DefaultDescent = -250;

			#region Properties

			/// <summary>
			///     Whether glyphs in the font are slanted.
			/// </summary>
			public bool IsItalic => isItalic;

			/// <summary>
			///     Whether the font is embedded in the document.
			/// </summary>
			public bool IsEmbedded => isEmbedded;

			/// <summary>
			///     Whether the font is one of the standard fonts.
			/// https://en.wikipedia.org/wiki/Portable_Document_Format#Standard_Type_1_Fonts_(Standard_14_Fonts)
			/// </summary>
			public bool IsStandard => isStandard;

			#endregion

			#region Constructors

			public FontDescriptor(
				int fontId, string fontName, string fontFamily, int ascent, int descent,
				bool isBold, bool isItalic, bool isEmbedded, bool isStandard)
			{
				this.fontId = fontId;
				this.fontName = fontName;
				this.fontFamily = fontFamily;
				this.ascent = ascent;
				this.descent = descent;
				this.isBold = isBold;
				this.isItalic = isItalic;
				this.isEmbedded = isEmbedded;
				this.isStandard = isStandard;
			}

			/// <summary>
			/// Creates the shared family-name cache and sets the order in which GetFontName queries
			/// the string properties. A property's position in this array lowers its score by that
			/// many points.
			/// </summary>
			static FontDescriptor()
			{
				fontNameSubstitutions = new();
				standardFontIds = new[] { 3, 1, 2, 4 };
			}

			#endregion

			#region Equality

			/// <summary>
			/// Only the name and the two style flags count, so descriptors that differ only in id,
			/// family, ascent, descent, embedding or standard status compare equal.
			/// </summary>
			public bool Equals(FontDescriptor? other)
			{
				if (other is null)
					return false;
				if (ReferenceEquals(this, other))
					return true;
				return FontName == other.FontName
				       && IsBold == other.IsBold
				       && IsItalic == other.IsItalic;
			}

			public override bool Equals(object? obj)
			{
				if (obj is null)
				{
					return false;
				}

				// Requiring the exact runtime type means a derived-class instance never equals a
				// base-class one, even when the fields match.
				return GetType() == obj.GetType() && Equals((FontDescriptor)obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// Mixes the same three values that Equals compares, so equal descriptors hash
					// alike; unchecked lets the multiplication by 397 wrap.
					var hashCode = FontName.GetHashCode();
					hashCode = (hashCode * 397) ^ IsBold.GetHashCode();
					hashCode = (hashCode * 397) ^ IsItalic.GetHashCode();
					return hashCode;
				}
			}

			public static bool operator ==(FontDescriptor? left, FontDescriptor? right)
			{
				return object.Equals(left, right);
			}

			public static bool operator !=(FontDescriptor? left, FontDescriptor? right)
			{
				return !object.Equals(left, right);
			}

			#endregion

			/// <summary>
			/// Every metric comes from the character at fontCharIndex on the text page; fontId is
			/// only stored and takes no part in the lookups.
			/// </summary>
			internal static FontDescriptor FromFontId(API.HFPDFTextPage hFpdfTextPage, int fontId, int fontCharIndex)
			{
				var extFontMetrics = API.FPDFText_GetExtendedFontMetrics(hFpdfTextPage, fontCharIndex);
				var fontName = GetFontName(hFpdfTextPage, fontCharIndex);
				var fontFamily = ConvertNameToFamily(fontName);
				var hFont = API.FPDFPage_GetFontFromCharIndex(hFpdfTextPage, fontCharIndex);
				var ascent = GetAscent(hFont);
				var descent = GetDescent(hFont);

				return new(
					fontId, fontName, fontFamily, ascent, descent, extFontMetrics.is_bold, extFontMetrics.is_italic,
					extFontMetrics.is_embedded, extFontMetrics.is_standard_font);
			}

			private static int GetAscent(API.HUnownedFPDFFont? hFpdfFont)
			{
				if (hFpdfFont == null)
					return DefaultAscent;

				// The pattern fails both for a null box and for one whose Top is zero, and either
				// case yields DefaultAscent.
				if (API.FPDF_GetGlyphCharBox(hFpdfFont, 'A') is not { Top: not 0 } rectangle)
					return DefaultAscent;

				return rectangle.Top;
			}

			private static int GetDescent(API.HUnownedFPDFFont? hFpdfFont)
			{
				if (hFpdfFont == null)
					return DefaultDescent;

				// Works the same way with the bottom edge of lowercase g; a null box or a zero
				// Bottom gives DefaultDescent.
				if (API.FPDF_GetGlyphCharBox(hFpdfFont, 'g') is not { Bottom: not 0 } rectangle)
					return DefaultDescent;

				return rectangle.Bottom;
			}

			private static string GetFontName(API.HFPDFTextPage hFpdfTextPage, int fontCharIndex)
			{
				// Both arrays are indexed by property id, not loop position, so they need length 5
				// to hold ids up to 4. Slot 0 is never written and stays null with a score of 0.
				var propertyValues = new string[5];
				var scores = new double[5];
				foreach (var (propertyName, index) in standardFontIds.Select((n, i) => (n, i)))
				{
					var property = API.FPDFText_GetFontStringProperty(hFpdfTextPage, fontCharIndex, propertyName);
					// Null, empty and "UNTITLED" values are skipped, which leaves their slot at
					// score 0.
					if (!HasUsableName(property))
						continue;

					// "#20" is the PDF name escape for a space, so "Times#20New#20Roman" becomes
					// "Times New Roman".
					var normalized = property.Replace("#20", " ");

					propertyValues[propertyName] = normalized;

					// Names of only letters, spaces, underscores and hyphens score 12 minus
					// position, other names 8 minus position, and CIDFont names 4 minus position.
					// For example, id 3 holding "Arial" scores 12, while id 1 holding
					// "ABCDEF+Arial" scores 8 - 1 = 7 because of the plus sign, so id 3 wins. The
					// score ranges 9–12, 5–8 and 1–4 never overlap, so no two scores tie.
					if (normalized.StartsWith("CIDFont", StringComparison.CurrentCulture))
						scores[propertyName] = 4 - index;
					else if (normalized.All(ch => char.IsLetter(ch) || ch == ' ' || ch == '_' || ch == '-'))
						scores[propertyName] = 12 - index;
					else
						scores[propertyName] = 8 - index;
				}

				// Using the best property we have to "guess" font's name
				var (indexOfSelectedProp, _, _) = scores
					.Aggregate(
						seed: (
							index: 0,
							maxScore: 0.0,
							count: 0),
						(agg, score) => score > agg.maxScore
							? (agg.count, score, agg.count + 1)
							: (agg.index, agg.maxScore, agg.count + 1));
				// The fold starts at slot 0 with score 0 and keeps the first slot whose score
				// strictly exceeds the best so far. If every property was unusable, slot 0 is
				// chosen; its value is null, which gives "Untitled".
				var bestKnownName = propertyValues[indexOfSelectedProp];

				return bestKnownName is not null
					? CleanUpClearlyStrippedName(bestKnownName)
					: "Untitled";
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private static bool HasUsableName(string? value)
			{
				return !string.IsNullOrEmpty(value) && !value.Equals("UNTITLED", StringComparison.OrdinalIgnoreCase);
			}

			private static string CleanUpClearlyStrippedName(string value)
			{
				int subsetPrefixLength = "ABCDEF+".Length;

				// Removes a six-character tag followed by "+", so "ABCDEF+Arial" becomes "Arial".
				// Only the position of the plus is checked, and the name must be longer than seven
				// characters, so a bare tag is returned unchanged.
				if (value.Length > subsetPrefixLength && value[6] == '+')
					return value[subsetPrefixLength..];

				return value;
			}

			private static string ConvertNameToFamily(string name)
			{
				// Only names that reach the suffix-stripping path are cached, so Helvetica and
				// CIDFont names are worked out again on every call.
				if (fontNameSubstitutions.TryGetValue(name, out var familyName))
					return familyName;

				var uppercasedName = name.ToUpperInvariant();
				if (uppercasedName.Contains("HELVETICA"))
				{
					if (uppercasedName.Contains("NEUE"))
						return "Helvetica Neue";
					return "Helvetica";
				}

				if (name.StartsWith("CIDFont", StringComparison.CurrentCulture))
				{
					// Type0 fonts cannot be normalized
					return name;
				}

				// "superior" family is always the one before the style separator
				var superiorFamily = new string(name.TakeWhile(c => !c.IsAnyOf(',', '-', '_')).ToArray());
				// Later suffix checks run case-insensitive only when the family is written in
				// uppercase.
				var isUppercased = superiorFamily.Equals(superiorFamily.ToUpperInvariant(), StringComparison.Ordinal);
				// One vendor or subset suffix is cut first, then the loop strips style suffixes
				// one at a time. For "ArialMT-BoldItalic" the family part is "ArialMT", which
				// becomes "Arial". For "TimesBold" the first step finds nothing and the loop cuts
				// "Bold", leaving "Times".
				superiorFamily = superiorFamily[..SubstringWithoutSubSetSuffix(superiorFamily, isUppercased)].Trim();
				int lastIndex;
				// Each pass shortens the string, and values of two characters or fewer come back
				// unchanged, so the loop ends.
				while ((lastIndex = SubstringWithoutSubSetOrSpecificationSuffix(superiorFamily, isUppercased)) < superiorFamily.Length)
				{
					superiorFamily = superiorFamily[..lastIndex].Trim();
				}

				fontNameSubstitutions[name] = superiorFamily;
				return superiorFamily;
			}

			private static int SubstringWithoutSubSetSuffix(string value, bool caseInsensitive)
			{
				var length = value.Length;
				if (length <= "XY".Length)
					return length;

				// The trailing-A test runs before case folding, so it only removes an uppercase A.
				// The flag is set only for all-uppercase names, so the lowercase 'd' and 'o' cases
				// apply to mixed-case names.
				var c = value[length - 1];
				if (c == 'A')
					return length - 1; // "ArialA"

				if (caseInsensitive)
					c = char.ToUpper(c, CultureInfo.CurrentCulture);

				switch (c)
				{
					case 'T':
						if (value.EndsWith("MT", caseInsensitive, CultureInfo.CurrentCulture)) // Arial-Italic-MT
							return length - "MT".Length;

						if (value.EndsWith("LT", caseInsensitive, CultureInfo.CurrentCulture)) // Arial-Italic-LT
							return length - "LT".Length;

						if (value.EndsWith("PT", caseInsensitive, CultureInfo.CurrentCulture)) // Arial-Italic-PT
							return length - "PT".Length;

						if (value.EndsWith("BT", caseInsensitive, CultureInfo.CurrentCulture)) // Arial-Italic-BT
							return length - "BT".Length;

						break;

					case 'B':
						if (value.EndsWith("FB", caseInsensitive, CultureInfo.CurrentCulture)) // Arial-Italic-FB
							return length - "FB".Length;

						break;

					case 'W':
						if (value.EndsWith("URW", caseInsensitive, CultureInfo.CurrentCulture)) // NimbusRomNo9L-Reg-URW
							return length - "URW".Length;
						break;

					case 'd':
						if (value.EndsWith("LT Std", caseInsensitive, CultureInfo.CurrentCulture)) // MyriadArabic LT Std
							return length - "LT Std".Length;
						break;

					case 'o':
						if (value.EndsWith("LT Pro", caseInsensitive, CultureInfo.CurrentCulture)) // MyriadArabic LT Pro
							return length - "LT Pro".Length;
						break;
				}

				return length;
			}

			private static int SubstringWithoutSubSetOrSpecificationSuffix(string value, bool caseInsensitive)
			{
				var length = value.Length;
				if (length <= "XY".Length)
					return length;

				// The switch is on the exact last character, and the 'a', 'x', 'w' and 'y' cases
				// compare ordinally whatever the flag says. Within a case the first matching
				// suffix wins, and each call removes at most one suffix.
				switch (value[length - 1])
				{
					case 'd':
						if (value.EndsWith("Bold", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Bold".Length;
						if (value.EndsWith("Bld", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Bld".Length;
						if (value.EndsWith("Med", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Med".Length;
						if (value.EndsWith("Cond", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Cond".Length;
						if (value.EndsWith("Condensed", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Condensed".Length;
						break;
					case 't':
						if (value.EndsWith("BoldIt", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "BoldIt".Length;
						if (value.EndsWith("Light", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Light".Length;
						break;
					case 'k':
						if (value.EndsWith("Thick", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Thick".Length;
						if (value.EndsWith("Black", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Black".Length;
						if (value.EndsWith("Blk", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Blk".Length;
						break;
					case 'l':
						if (value.EndsWith("Normal", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Normal".Length;
						break;
					case 'r':
						if (value.EndsWith("Regular", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Regular".Length;
						break;
					case 'c':
						if (value.EndsWith("Italic", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Italic".Length;
						break;
					case 'e':
						if (value.EndsWith("Oblique", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Oblique".Length;
						if (value.EndsWith("Wide", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Wide".Length;
						if (value.EndsWith("Monospace", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Monospace".Length;
						break;
					case 'm':
						if (value.EndsWith("Medium", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Medium".Length;
						break;
					case 'n':
						if (value.EndsWith("Thin", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Thin".Length;
						break;
					case 'S':
						if (value.EndsWith("MS", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "MS".Length;
						if (value.EndsWith("PS", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "PS".Length;
						break;
					case 'o':
						if (value.EndsWith("Mono", caseInsensitive, CultureInfo.CurrentCulture))
							return length - "Mono".Length;
						break;
					case 'a':
						if (value.EndsWith("Extra", StringComparison.Ordinal))
							return length - "Extra".Length;
						break;
					case 'x':
						if (value.EndsWith("Ex", StringComparison.Ordinal))
							return length - "Ex".Length;
						break;
					case 'w':
						if (value.EndsWith("Narrow", StringComparison.Ordinal))
							return length - "Narrow".Length;
						break;
					case 'y':
						if (value.EndsWith("Heavy", StringComparison.Ordinal))
							return length - "Heavy".Length;
						break;
				}

				return length;
			}

			/// <summary>
			/// The name also serves as the family, the metrics take the defaults, and every flag is
			/// false.
			/// </summary>
			internal static FontDescriptor CreateForTesting(int fontId, string fontName)
			{
				return new(fontId, fontName, fontName, DefaultAscent, DefaultDescent, false, false, false, false);
			}
		}
	}
}
