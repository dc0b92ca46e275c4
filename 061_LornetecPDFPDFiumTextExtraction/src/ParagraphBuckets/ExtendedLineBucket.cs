/*
 * Wraps a LineBucket with typographic data for one text line: a baseline, dominant font and
 * font-family keys, ascent and descent extents, and the words split from its characters.
 * FromLineBucket is the only way to build one. It takes the line's characters, splits them into
 * words using the CharacterGapAnalyser's gap cutoffs, and picks the dominant font keys, reusing
 * the previous line's keys when they also occur here, so lines are expected to be built in order.
 * It then derives the baseline and vertical extents from the chosen font's metrics and the line's
 * unrotated bounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable MemberCanBePrivate.Global

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    public class ExtendedLineBucket
    {
        public LineBucket LineBucket { get; }

        /// <summary>
        /// The overall order of this line bucket in the document.
        /// </summary>
        public int Index { get; }
        [MinLength(1)] public IReadOnlyList<PDFium.PDFiumDocument.TextCharacter> TextCharacters { get; }

        /// <summary>
        /// Average untransformed origin Y of the characters set in the chosen font, passed in from
        /// FromLineBucket.
        /// </summary>
        public float Baseline { get; }
        [MinLength(1)] public IReadOnlyList<(string font, int fontSize)> CommonFontKeys { get; }
        [MinLength(1)] public IReadOnlyList<(string fontFamily, int fontSize)> CommonFontFamilyKeys { get; }
        /// <summary>
        /// Descent is negative by convention, so subtracting it adds its size: ascent 9 and descent
        /// -3 give a height of 12.
        /// </summary>
        public float BaseLineHeight => _baseAscent - _baseDescent;
        public float MaxAscent { get; }
        public float MaxDescent { get; }
        public float MaxLineHeight => MaxAscent - MaxDescent;

        /// <summary>
        /// Pads the font ascent by 20% as a floor. With baseline 100, MaxAscent 9 and base ascent
        /// 9, the max is 10.8 and Top is 89.2.
        /// </summary>
        public float Top => Baseline - Math.Max(MaxAscent, _baseAscent * 1.2f);
        public float Bottom => Baseline - Math.Min(MaxDescent, _baseDescent * 1.2f);

        private readonly float _baseAscent;
        private readonly float _baseDescent;

        /// <summary>
        /// Computed once and cached in _isListItem. Words.First() throws if the line has no words.
        /// </summary>
        public bool IsListItem =>
            _isListItem ??= TextCharacters.FirstOrDefault(tc => !tc.IsWhitespace())?.IsBulletPoint == true || IsListIdentifier(Words.First().Text);

        private bool? _isListItem;

        /// <summary>
        /// Digits and punctuation are not upper case, so any of them in the line makes this false.
        /// It is recomputed on every access.
        /// </summary>
        public bool IsAllCapsBold =>
            CommonFontKeys.All(key => key.font.IndexOf("bold", StringComparison.OrdinalIgnoreCase) >= 0 || key.font.IndexOf("bld", StringComparison.OrdinalIgnoreCase) >= 0) &&
            TextCharacters.All(tc => tc.IsWhitespace() || char.IsUpper(tc.Character));

        /// <summary>
        /// Holds the lazy sequence from GetWords, so each enumeration runs the word splitting
        /// again.
        /// </summary>
        [MinLength(1)] public IEnumerable<Word> Words { get; }

        private ExtendedLineBucket(
            LineBucket lineBucket,
            int index,
            IEnumerable<PDFium.PDFiumDocument.TextCharacter> textCharacters,
            float baseline,
            IEnumerable<(string font, int fontSize)> commonFontKeys,
            IEnumerable<(string fontFamily, int fontSize)> commonFontFamilyKeys,
            float baseAscent,
            float baseDescent,
            float maxAscent,
            float maxDescent,
            IEnumerable<Word> words)
        {
            LineBucket = lineBucket;
            Index = index;
            TextCharacters = textCharacters.ToList();
            Baseline = baseline;
            CommonFontKeys = commonFontKeys.ToList();
            CommonFontFamilyKeys = commonFontFamilyKeys.ToList();
            _baseAscent = baseAscent;
            _baseDescent = baseDescent;
            MaxAscent = maxAscent;
            MaxDescent = maxDescent;
            Words = words;
        }

        public static ExtendedLineBucket FromLineBucket(
            LineBucket lineBucket,
            int index,
            ExtendedLineBucket prevLineBucket,
            CharacterGapAnalyser analyser)
        {
            var textCharacters = lineBucket.TextCharacters().ToList();
            var words = GetWords(textCharacters, analyser);
            var textCharacterFontKeys = textCharacters.Select(tc => GetKey(tc, false)).ToList();
            // First() throws on a line with no characters, so every line needs at least one.
            var familyFallback = textCharacterFontKeys.First();
            // When every character shares one font key, that key and its first character are used
            // directly, without any counting.
            var bestInBaseline = textCharacterFontKeys.All(key => key == familyFallback);

            List<(string fontFamily, int fontSize)> fontKeys;
            List<(string fontFamily, int fontSize)> fontFamilyKeys;
            float baseAscent;
            float baseDescent;
            float maxAscent;
            float maxDescent;
            float observed;

            if (bestInBaseline)
            {
                var repChar = textCharacters.First();

                fontKeys = new List<(string, int)> { familyFallback };
                fontFamilyKeys = new List<(string, int)> { GetKey(repChar, true) };
                // Scales metrics in 1000-unit glyph space to text space, using 750 and -250 when
                // the font gives no metrics. At size 12 the ascent becomes 750 × 0.012 = 9.
                var fontSizeRaw = repChar.FontSettings.VerticalScaleFontSize / 1000f;
                baseAscent = (repChar.FontSettings.Ascent ?? 750) * fontSizeRaw;
                baseDescent = (repChar.FontSettings.Descent ?? -250) * fontSizeRaw;
                observed = textCharacters.Average(tc => tc.UntransformedOrigin.Y);

                // Ensure that we use the full vertical range (assumes first line starts at top left corner)
                maxAscent = Math.Max(baseAscent, observed - lineBucket.UnrotatedBounds.Top);
                maxDescent = Math.Min(baseDescent, observed - lineBucket.UnrotatedBounds.Bottom);
            }
            else
            {
                // Keys come back from GetCommonOrPreviousKeys with the first counted key first.
                // Previous keys can only keep a key that this line also uses.
                fontKeys = GetCommonOrPreviousKeys(textCharacterFontKeys, prevLineBucket?.CommonFontKeys).ToList();
                fontFamilyKeys = GetCommonOrPreviousKeys(textCharacters.Select(tc => GetKey(tc, true)).ToList(),
                    prevLineBucket?.CommonFontFamilyKeys).ToList();

                var fontKey = fontKeys.First();
                // Every returned key comes from this line's own key counts, so IndexOf always
                // finds a character to take the metrics from.
                var textCharacter = textCharacters[textCharacterFontKeys.IndexOf(fontKey)];
                var fontSizeRaw = textCharacter.FontSettings.VerticalScaleFontSize / 1000f;

                baseAscent = (textCharacter.FontSettings.Ascent ?? 750) * fontSizeRaw;
                baseDescent = (textCharacter.FontSettings.Descent ?? -250) * fontSizeRaw;
                // The baseline averages only the characters in the chosen font, so smaller or
                // raised runs in other fonts do not shift it.
                observed = textCharacters.Where((tc, ix) => textCharacterFontKeys[ix] == fontKey).Average(tc => tc.UntransformedOrigin.Y);

                // Ensure that we use the full vertical range (assumes first line starts at top left corner)
                maxAscent = Math.Max(baseAscent, observed - lineBucket.UnrotatedBounds.Top);
                maxDescent = Math.Min(baseDescent, observed - lineBucket.UnrotatedBounds.Bottom);
            }

            return new ExtendedLineBucket(lineBucket, index, textCharacters, observed, fontKeys, fontFamilyKeys, baseAscent, baseDescent, maxAscent, maxDescent, words);
        }

        public override string ToString() => LineBucket.ToString();

        public Rectangle Bounds => LineBucket.Bounds;
        /// <summary>
        /// Taken from the first character, so the whole line is treated as being in that
        /// character's rotation group.
        /// </summary>
        public int RotationGroup => TextCharacters[0].RotationGroup;

        /// <summary>
        /// Lines in rotation group 0 reuse Bounds. Lines in any other group build a bounding box
        /// from the fragments' untransformed rectangles once and cache it.
        /// </summary>
        public Rectangle UnrotatedBounds => RotationGroup != 0
            ? _unrotatedBoundsCache ?? (_unrotatedBoundsCache = Rectangle.BoundingRectangle(LineBucket.LineFragments.Select(frag => frag.UntransformedRectangle)))
            : Bounds;

        private Rectangle? _unrotatedBoundsCache;

        /// <summary>
        /// Divides the horizontal overlap by the narrower width. [0,100] against [50,80] gives
        /// 30/30 = 1. [0,100] against [90,200] gives 10/100 = 0.1. Different rotation groups or a
        /// zero-width line give 0.
        /// </summary>
        public float HorizontalIntersectionRatio(ExtendedLineBucket other)
        {
            if (RotationGroup != other.RotationGroup)
                return 0f;

            var (left1, _, right1, _) = LineBucket.UnrotatedBounds;
            var (left2, _, right2, _) = other.LineBucket.UnrotatedBounds;
            var maxOverlap = Math.Min(right1 - left1, right2 - left2);

            if (maxOverlap <= 0)
                return 0;

            var overlap = Math.Min(right1, right2) - Math.Max(left1, left2);
            return Math.Max(0, overlap) / maxOverlap;
        }
        
        /// <summary>
        /// Splits inter- and intra-word whitespace.
        /// </summary>
        private static IEnumerable<Word> GetWords(IEnumerable<PDFium.PDFiumDocument.TextCharacter> textCharacters, CharacterGapAnalyser analyser)
        {
            List<PDFium.PDFiumDocument.TextCharacter>? buffer = new();
            PDFium.PDFiumDocument.TextCharacter? prev = null;
            double? gapCutOff = null;

            foreach (var textCharacter in textCharacters)
                if (buffer.Count == 0)
                {
                    // Whitespace before a word starts is skipped, so no word begins with
                    // whitespace.
                    if (textCharacter.IsWhitespace())
                        continue;
                    buffer.Add(textCharacter);
                    prev = textCharacter;
                    // Starting a word resets prev and the cutoff, so gaps are never measured
                    // across a whitespace break.
                    gapCutOff = analyser.GetWhiteSpaceCutoff(textCharacter);
                }
                else if (textCharacter.IsWhitespace())
                {
                    yield return Word.FromTextCharacters(buffer);
                    buffer.Clear();
                }
                else
                {
                    var characterGapCutOff = analyser.GetWhiteSpaceCutoff(textCharacter);
                    // The cutoff for a character pair is the smaller of the two characters'
                    // cutoffs, or whichever one is not null. Cutoffs of 2.0 and 1.5 with a gap of
                    // 1.8 split the word.
                    var newGapCutOff = characterGapCutOff != null && gapCutOff != null ? Math.Min(characterGapCutOff.Value, gapCutOff.Value) : characterGapCutOff ?? gapCutOff;
                    // Stores only this character's own cutoff, so the next pair compares against
                    // it rather than against the combined minimum.
                    gapCutOff = characterGapCutOff;
                    // The gap runs from the previous glyph's right edge to this glyph's left edge,
                    // in untransformed coordinates.
                    var diff = textCharacter.UntransformedRectangle.Left - prev!.UntransformedRectangle.Right;
                    prev = textCharacter;

                    if (newGapCutOff != null && diff > newGapCutOff)
                    {
                        yield return Word.FromTextCharacters(buffer);
                        buffer.Clear();
                    }

                    buffer.Add(textCharacter);
                }

            // Emits the last word when the line does not end in whitespace.
            if (buffer.Any())
                yield return Word.FromTextCharacters(buffer);
        }

        /// <summary>
        /// Returns the font key (font name or font family name, and the font size in tenths rounded to an integer)
        /// of a text character.
        /// </summary>
        private static (string font, int fontSize) GetKey(PDFium.PDFiumDocument.TextCharacter tc, bool useFamilyName)
        {
            // Adds 0.5 and truncates to round to tenths: 10.96 becomes 110.1, which gives 110. A
            // missing name becomes an empty string.
            var encoded = (int)(tc.FontSettings.FontSize * 10 + 0.5);

            return useFamilyName
                ? (tc.FontSettings.FamilyName ?? "", encoded)
                : (tc.FontSettings.FontName ?? "", encoded);
        }

        /// <summary>
        /// Returns the most probable keys. If a previous line is provided it also checks if any of the current keys match
        /// any of the previous ones (if so, it uses the previous keys). It turns out that this is frequently the case just
        /// due to how pdfium retrieves the fonts (i.e. which predominant fonts it may find).
        /// </summary>
        /// <param name="fontKeys">The font keys of all characters in the bucket</param>
        /// <param name="previousFontKeys">The optional previous font keys to consider</param>
        private static IEnumerable<(string fontFamily, int fontSize)> GetCommonOrPreviousKeys(ICollection<(string fontFamily, int fontSize)> fontKeys, IEnumerable<(string fontFamily, int fontSize)>? previousFontKeys)
        {
            // Integer division, so 12 characters give a cutoff of 2, and fewer than 5 characters
            // give 0, which always keeps the second key.
            var cutoff = fontKeys.Count / 5;
            var counter = new Counter<(string fontFamily, int fontSize)>();
            counter.Add(fontKeys);

            var ix = 0;

            return counter.MostCommon()
                .Where(pair =>
                {
                    ++ix;
                    // Keeps the first pair, keeps the second only if its count reaches the cutoff,
                    // and keeps any pair that also appears among the previous line's keys. ix
                    // counts correctly only because ToList enumerates the sequence once per call.
                    return ix == 1 || ix == 2 && pair.Value >= cutoff || previousFontKeys?.Contains(pair.Key) == true;
                })
                .Select(pair => pair.Key)
                .ToList();;
        }

        public static bool IsListIdentifier(string word)
        {
            switch (word.Length)
            {
                case 0: return false;
                // A single character counts only when it is a digit, so "a" or "•" on its own is
                // rejected here.
                case 1: return char.IsDigit(word[0]);
            }

            // A leading "(" or "[" is skipped, so "(a)" is checked as "a)".
            var prefix = word[0].IsAnyOf("([") ? 1 : 0;
            var letterCount = 0;
            var digitCount = 0;
            var result = false;

            foreach (var c in word.Skip(prefix))
                if (char.IsLetter(c))
                {
                    ++letterCount;
                    // After the first letter, only lower-case i, v or x may follow, up to six
                    // letters in all. "iv." passes, while "ab." and "IV." fail.
                    if (letterCount > 1 && !c.IsAnyOf("ivx") || letterCount > 6)
                        return false;
                }
                else if (char.IsNumber(c))
                {
                    ++digitCount;
                    if (digitCount > 3)
                        return false;
                }
                else
                {
                    // Terminators only count after at least one letter or digit. Later characters
                    // do not clear the result, so "1.2" is accepted while "12" with no terminator
                    // is not.
                    result = c.IsAnyOf(".)]") && letterCount + digitCount > 0;
                    if (!result)
                        break;
                }

            return result;
        }
    }
}
