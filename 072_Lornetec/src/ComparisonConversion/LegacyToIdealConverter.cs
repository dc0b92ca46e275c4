/*
 * Turns the style changes of one legacy change record into text tokens and "style-replacement"
 * operations. Convert walks each LegacyStyleChange, and ConvertStyleChange cuts the left and right
 * text by that change's character range. It makes a token for each side whose slice is only part
 * of its text, looks up both sides' styles by index, and asks CompareStyles for per-kind deltas.
 * New tokens and operations collect in one ConversionResult, and the caller's token lists serve
 * only as a fallback source of token ids. Every new id comes from the session's Uuid call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.ComparisonData.Converters.Legacy;
using RegionGeometry;

namespace ComparisonConversion
{
    internal static class LegacyToIdealConverter
    {
        /// <summary>
        /// Fixed order in which style kinds are compared, so deltas always come out as color, font,
        /// emphasis, size.
        /// </summary>
        private static readonly string[] StyleKinds = new[] { "color", "font", "emphasis", "size" };

        /// <summary>
        /// An unknown kind yields an empty string on both sides, which compares equal and so never
        /// produces a delta.
        /// </summary>
        private static string GetStyleValue(LegacyStyleProperties style, string kind)
        {
            switch (kind)
            {
                case "color":
                    return style.Color;
                case "font":
                    return style.Font;
                case "emphasis":
                    return style.Emphasis;
                case "size":
                    return style.Size;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Returns null when both values are the same string, so unchanged kinds are dropped. Size
        /// values are turned into numbers, emphasis gets its own value type, and color and font
        /// keep their raw strings.
        /// </summary>
        private static StyleDelta? CreateDelta(string kind, string original, string modified)
        {
            if (original == modified)
            {
                return null;
            }

            if (kind == "size")
            {
                return new StyleDelta
                {
                    Kind = kind,
                    Value = new StyleDeltaValue
                    {
                        Original = ParseSize(original),
                        Modified = ParseSize(modified)
                    }
                };
            }

            if (kind == "emphasis")
            {
                return new StyleDelta
                {
                    Kind = kind,
                    Value = new EmphasisStyleDeltaValue
                    {
                        Original = original,
                        Modified = modified
                    }
                };
            }

            return new StyleDelta
            {
                Kind = kind,
                Value = new StyleDeltaValue
                {
                    Original = original,
                    Modified = modified
                }
            };
        }

        /// <summary>
        /// Null or empty text counts as 0.0, and text that doesn't parse as a float in the
        /// invariant culture gives null. For example "12.5" gives 12.5, while "12,5" gives null
        /// because thousands separators aren't allowed by NumberStyles.Float.
        /// </summary>
        private static Object? ParseSize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0.0;
            }

            double size;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out size))
            {
                return size;
            }

            return null;
        }

        /// <summary>
        /// If either side's style is missing the list is empty, so an out-of-range style index
        /// still leads to an operation, just one with no deltas.
        /// </summary>
        public static List<StyleDelta> CompareStyles(LegacyStyleProperties? left, LegacyStyleProperties? right)
        {
            var deltas = new List<StyleDelta>();
            if (left == null || right == null)
            {
                return deltas;
            }

            foreach (var kind in StyleKinds)
            {
                var delta = CreateDelta(kind, GetStyleValue(left, kind), GetStyleValue(right, kind));
                if (delta != null)
                {
                    deltas.Add(delta);
                }
            }

            return deltas;
        }

        /// <summary>
        /// Holds what one Convert call produces; the getters return the live lists that
        /// ConvertStyleChange appends to.
        /// </summary>
        public sealed class ConversionResult
        {
            public List<DocumentToken> GetLeftTokens() { return leftTokens; }
            public List<DocumentToken> GetRightTokens() { return rightTokens; }
            public List<ComparisonOperation> GetOperations() { return operations; }

            private readonly List<DocumentToken> leftTokens = new List<DocumentToken>();
            private readonly List<DocumentToken> rightTokens = new List<DocumentToken>();
            private readonly List<ComparisonOperation> operations = new List<ComparisonOperation>();
        }

        /// <summary>
        /// Keeps the full source text beside the cut piece so CreateToken can tell whether the
        /// slice covered all of it.
        /// </summary>
        private sealed class RegionSlice
        {
            public String GetSource() { return source; }
            public void SetSource(String text) { source = text; }
            public String GetValue() { return value; }
            public void SetValue(String text) { value = text; }
            public Region GetRegion() { return region; }
            public void SetRegion(Region newRegion) { region = newRegion; }

            private String source = String.Empty;
            private String value = String.Empty;
            private Region region = new Region();
        }

        /// <summary>
        /// Clamps the range to the text before cutting. With "hello", from 1 and to 9 give "ello";
        /// from 4 and to 2 give an empty string because start is past end.
        /// </summary>
        private static RegionSlice Slice(string text, Region region, int from, int to)
        {
            var start = from < 0 ? 0 : from;
            var end = to > text.Length ? text.Length : to;
            var value = (start <= end && start <= text.Length)
                ? text.Substring(start, Math.Max(0, end - start))
                : String.Empty;
            var slice = new RegionSlice();
            slice.SetSource(text);
            slice.SetValue(value);
            slice.SetRegion(region);
            return slice;
        }

        private static DocumentToken? CreateToken(RegionSlice slice, LegacyConverterSession session)
        {
            // A slice as long as its source spans the whole text, so no token is made and
            // ResolveTokenId falls back to an existing one.
            if (slice.GetSource().Length == slice.GetValue().Length)
            {
                return null;
            }

            return new DocumentToken
            {
                Id = session.Uuid("tok"),
                Kind = "text",
                Regions = new List<Region> { slice.GetRegion() },
                Value = slice.GetValue()
            };
        }

        /// <summary>
        /// Prefers the newly made token, then the first of the caller's tokens, and otherwise null.
        /// </summary>
        private static string? ResolveTokenId(DocumentToken? token, List<DocumentToken> fallback)
        {
            if (token != null)
            {
                return token.Id;
            }

            if (fallback.Count > 0)
            {
                return fallback[0].Id;
            }

            return null;
        }

        private static void ConvertStyleChange(
            LegacyStyleChange styleChange,
            LegacyChange change,
            List<DocumentToken> leftTokens,
            List<DocumentToken> rightTokens,
            ConversionResult result,
            LegacyConverterSession session)
        {
            // Without both regions the style change is skipped: no tokens and no operation.
            if (styleChange.LeftRegion == null || styleChange.RightRegion == null)
            {
                return;
            }

            // A shared Text wins over the side-specific texts, so both sides are then cut from the
            // same string.
            var leftText = change.Text ?? change.LeftText ?? String.Empty;
            var rightText = change.Text ?? change.RightText ?? String.Empty;
            // Both sides use the same TxtFrom and TxtTo range.
            var leftSlice = Slice(leftText, RegionConverter.ToRegion(styleChange.LeftRegion), styleChange.TxtFrom, styleChange.TxtTo);
            var rightSlice = Slice(rightText, RegionConverter.ToRegion(styleChange.RightRegion), styleChange.TxtFrom, styleChange.TxtTo);

            var leftToken = CreateToken(leftSlice, session);
            var rightToken = CreateToken(rightSlice, session);
            if (leftToken != null)
            {
                result.GetLeftTokens().Add(leftToken);
            }
            if (rightToken != null)
            {
                result.GetRightTokens().Add(rightToken);
            }

            LegacyStyleProperties? leftStyle = null;
            LegacyStyleProperties? rightStyle = null;
            var stylesInfo = change.StylesInfo;
            // Style indexes are bounds-checked; a negative or too-large index leaves that side's
            // style null.
            if (stylesInfo?.LeftStyles != null && styleChange.LeftStyle >= 0 && styleChange.LeftStyle < stylesInfo.LeftStyles.Count)
            {
                leftStyle = stylesInfo.LeftStyles[styleChange.LeftStyle];
            }
            if (stylesInfo?.RightStyles != null && styleChange.RightStyle >= 0 && styleChange.RightStyle < stylesInfo.RightStyles.Count)
            {
                rightStyle = stylesInfo.RightStyles[styleChange.RightStyle];
            }

            var tokenId = new OperationTokenId
            {
                Original = ResolveTokenId(leftToken, leftTokens),
                Modified = ResolveTokenId(rightToken, rightTokens)
            };

            // One operation is added for each style change that gets this far, even when its delta
            // list is empty.
            result.GetOperations().Add(new ComparisonOperation
            {
                Id = session.Uuid("op"),
                Kind = "style-replacement",
                TokenId = tokenId,
                Deltas = CompareStyles(leftStyle, rightStyle)
            });
        }

        public static ConversionResult Convert(LegacyChange change, List<DocumentToken> leftTokens, List<DocumentToken> rightTokens, LegacyConverterSession session)
        {
            var result = new ConversionResult();
            // A missing StylesInfo or StyleChanges list means no iterations and an empty result.
            foreach (var styleChange in change.StylesInfo?.StyleChanges ?? new List<LegacyStyleChange>())
            {
                ConvertStyleChange(styleChange, change, leftTokens, rightTokens, result, session);
            }

            return result;
        }
    }
}
