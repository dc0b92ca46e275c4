/*
 * Builds serializable snapshots of text fragments for reading-order work, each holding a
 * caller-given index, the fragment's rectangle, its text, the source character indices and a font.
 * One factory covers multi-line blocks and the other covers a single fragment; both take the font
 * from the first non-whitespace character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
    [Serializable]
    public class ReadingOrderBound
    {
        public int Index { get; private set; }
        public Rectangle Rectangle { get; private set; }
        public string Text { get; private set; }
        public IReadOnlyList<int> CharIndices { get; private set; }
        public FontSettings FontSettings { get; private set; }

        public enum NodeType
        {
            BlockFragments,
            LineFragments,
        }

        public static ReadingOrderBound FromBlockFragment(BlockFragment fragment, int index)
        {
            // Lines are joined with "\n", so lines "ab" and "cd" give Text "ab\ncd" (five chars),
            // while CharIndices below holds four entries with no separator.
            var lineTexts = fragment.LineFragments.Select(line => line.TextCharacters.Select(tch => tch.Character).StringConcat());
            var blockText = string.Join("\n", lineTexts);
            var charIndices = fragment.LineFragments.SelectMany(f => f.TextCharacters).Select(tch => tch.Index).ToArray();
            // Reads only the first line, which must exist; if that line is all whitespace,
            // FontSettings is null even when later lines have text.
            var tc0 = fragment.LineFragments[0].TextCharacters.FirstOrDefault(tc => !tc.IsWhitespace());
            var bound = new ReadingOrderBound
            {
                Index = index,
                Rectangle = fragment.Rectangle,
                Text = blockText,
                CharIndices = charIndices,
                FontSettings = tc0?.FontSettings
            };

            return bound;
        }

        public static ReadingOrderBound FromFragment(Fragment fragment, int index)
        {
            var text = fragment.TextCharacters.Select(tch => tch.Character).StringConcat();
            var charIndices = fragment.TextCharacters.Select(tch => tch.Index).ToArray();
            // An empty or all-whitespace fragment leaves FontSettings null.
            var firstTextCharacter = fragment.TextCharacters.FirstOrDefault(tc => !tc.IsWhitespace());
            var bound = new ReadingOrderBound
            {
                Index = index,
                Rectangle = fragment.Rectangle,
                Text = text,
                CharIndices = charIndices,
                FontSettings = firstTextCharacter?.FontSettings
            };
            return bound;
        }
    }
}
