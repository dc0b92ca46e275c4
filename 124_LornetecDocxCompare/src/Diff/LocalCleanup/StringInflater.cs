/*
 * Gives special characters weight by repeating each one a fixed number of times, so a diff treats
 * a run of copies as one heavy unit, and collapses the runs back afterwards. The constructor
 * assigns a weight to form feed and to every character of the listed codec types, and collects the
 * immovable set. Inflate expands text before diffing. EnsureAlignmentOnInflated repairs diffs
 * whose operation boundaries cut through a run by merging nodes, re-diffing the uncut text and
 * inflating it again. Deflate turns an inflated edit script back into ordinary text, asserting
 * that every run is whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Chars;
using CharSet = Lornetec.Collections.CharSet;
using IReadOnlyCharSet = Lornetec.Collections.IReadOnlyCharSet;
using Lornetec.CDiff;
using Lornetec.Compare.Common;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup
{
    /// <summary>
    /// Manages repeated characters for special character codecs to aid local cleanup by tricking it into evaluating
    /// runs of these special characters as a unit.
    /// </summary>
    ///
    /// <example>
    /// <pre>
    ///     var stringInflater = new StringInflater(state);
    ///
    ///     stringInflater.GetInflatedChars();    //  ['a', 'b', 'c']
    ///     stringInflater.Inflate("a b");        //  "aaaabbb" (if a^4 and b^3 are the chars' respective weights)
    ///     stringInflater.Deflate(editScript);
    /// </pre>
    /// </example>
    ///
    internal class StringInflater
    {
        /// <summary>
        /// Maps each weighted character to how many times Inflate repeats it; Deflate and the run
        /// checks use the same number to validate and collapse runs.
        /// </summary>
        private readonly Dictionary<char, int> _charInfo = new Dictionary<char, int>();
        /// <summary>
        /// Holds characters of listed codec types that are not in _ignoreTypesForMovableChar; form
        /// feed is never added.
        /// </summary>
        private readonly CharSet _immovableChars = new CharSet();

        // We don't mind if table of contents is merged with random headings *usually*, and some documents
        // have spaces inserted randomly which would massively slow things down if they gained weight in local cleanup
        private readonly Dictionary<Type, int> _chars = new Dictionary<Type, int>
        {
            { typeof(AlternateContentCodec), 20  },
            { typeof(ComplexFieldCodec), 10  },
            { typeof(HeadingStartCodec), 5  },
            { typeof(HeadingEndCodec), 5  },
            { typeof(TableEndOfCellCodec), 3  },
            { typeof(HyperlinkCodec), 10  },
            { typeof(ImageCodec), 20  },
            { typeof(TextBoxCodec), 20  },
            { typeof(OMathCodec), 10  },
            { typeof(TabCodec), 3  },
            { typeof(PTabCodec), 3  },
            { typeof(TableCodec), 20  },
            { typeof(SdtStartBlockCodec), 10  },
            { typeof(SdtEndBlockCodec), 10  },
            { typeof(SdtStartRunCodec), 10  },
            { typeof(SdtEndRunCodec), 10  },
            { typeof(TableOfContentsCodec), 30  },
            { typeof(WhitespaceLongCodec), 5  },
            { typeof(ReadingDirCodec), 10  },
            { typeof(BdoCodec), 10  },
        };

        /// <summary>
        /// These codec types still receive weight, but their characters are kept out of the
        /// immovable set.
        /// </summary>
        private readonly HashSet<Type> _ignoreTypesForMovableChar = new HashSet<Type>
        {
            typeof(HeadingStartCodec),
            typeof(HeadingEndCodec),
            typeof(WhitespaceLongCodec),
            typeof(TabCodec),
            typeof(PTabCodec),
        };

        public StringInflater(ComparisonState state)
        {
            var mgr = state.SpecialCharacterManager;

            // Paragraph characters must be exactly newline and form feed; only form feed is
            // weighted below, and newline stays a single character.
            Assert.That(mgr.GetSpecialCharactersForType<ParagraphCodec>().SetEquals(
                        new []{CharCode.NewLine, CharCode.FormFeed}),
                "mgr.GetSpecialCharactersForType<ParagraphCodec>().SetEquals(\r\n" +
                "                        new []{CharCode.NewLine, CharCode.FormFeed})");

            // Paragraph breaks weigh 50 in the FromPdf compatibility mode and 10 otherwise.
            var paragraphWeight = state.Config.DocxCompareCompatibilityMode == DocxCompareCompatibilityMode.FromPdf
                ? 50
                : 10;

            // Dictionary.Add throws on a repeated key, so form feed must not belong to any listed
            // codec type, and no character may belong to two of them.
            _charInfo.Add(CharCode.FormFeed, paragraphWeight);

            foreach (var (type, weight) in _chars)
            {
                var charsForType = mgr.GetSpecialCharactersForType(type);

                foreach (var sc in charsForType)
                    _charInfo.Add(sc, weight);

                // Weighting and immovability are decided separately, so a character can be
                // weighted but still movable.
                if (!_ignoreTypesForMovableChar.Contains(type))
                    _immovableChars.UnionWith(charsForType);
            }
        }

        /// <summary>
        /// Gets the collection of characters which need to be inflated.
        /// </summary>
        /// <returns>
        /// The collection of characters which need to be inflated.
        /// </returns>
        public IEnumerable<char> GetInflatedChars()
        {
            return _charInfo.Keys;
        }

        public IReadOnlyCharSet GetImmovableChars()
        {
            return _immovableChars;
        }

        /// <summary>
        /// Swaps out characters with inflated representations of them.
        /// </summary>
        ///
        /// <param name="target">Text to inflate.</param>
        ///
        /// <returns>
        /// Inflated text.
        /// </returns>
        public string Inflate(string target)
        {
            var sb = new StringBuilder();

            // With form feed at weight 10, "a", form feed, "b" becomes a, ten form feeds, b:
            // twelve characters.
            foreach (var @char in target)
            {
                if (_charInfo.TryGetValue(@char, out var weight))
                    sb.Append(@char, weight);
                else
                    sb.Append(@char);
            }

            return sb.ToString();
        }

        // Scans for groups of the same characters in the text and collapses runs of the inflated representations
        // down into one character.
        /// <summary>
        /// Deflates the specified edit script.
        /// </summary>
        /// <param name="expanded">The edit script.</param>
        /// <returns>EditScript.</returns>
        /// <exception cref="InvalidCaseException">op</exception>
        public EditScript Deflate(EditScript expanded)
        {
            // With nothing weighted, Inflate never changed anything, so the script is already
            // deflated.
            if (!_charInfo.Any())
                return expanded;

            var result = new EditScript();

            foreach (var node in expanded)
            {
                switch (node.Value)
                {
                    case Equal op:
                        result.AppendEqual(Deflate(op.Eq.ToString()));
                        break;

                    case DelIns op:
                        result.AppendDelIns(Deflate(op.Del.ToString()), Deflate(op.Ins.ToString()));
                        break;

                    // Only Equal and DelIns are expected here; any other operation type throws.
                    default:
                        throw new InvalidCaseException(node);
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the first character of each weighted run and skips the next weight-1 copies,
        /// asserting they match. For example, 20 form feeds at weight 10 become 2, while a run cut
        /// short at the end of the text, or interrupted by another character, fails an assertion.
        /// </summary>
        private StringBuilder Deflate(string text)
        {
            var dedupe = new StringBuilder();

            using (var iter = text.GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var c = iter.Current;
                    dedupe.Append(c);

                    if (_charInfo.TryGetValue(c, out var weight))
                    {
                        for (var i = 1; i < weight; i++)
                        {
                            Assert.That(iter.MoveNext(), "expanded characters split between operations!");
                            Assert.That(iter.Current == c,
                                $"Expected same character {weight} times in a row!");
                        }
                    }
                }

                return dedupe;
            }
        }

        /// <summary>
        /// Re-adjust operations such that continuous blocks which may originate from the same character run are
        /// diffed together so that we do not split characters over multiple operations.
        /// </summary>
        /// <param name="diff">The resulting operation set</param>
        public void EnsureAlignmentOnInflated(EditScript diff, CharacterOptions characterOptions)
        {
            // The loop re-reads node.Next after each step, so it continues from whatever node
            // ReplaceRange hands back.
            for (var node = diff.FirstOrDefault(); node != null; node = node.Next)
            {
                // HasNonEvenRun looks only at the run at the end of each text, so a cut run is
                // caught on the node that comes before the cut.
                var containsInflatedChar = node.Value switch
                {
                    Equal op => HasNonEvenRun(op.Eq.ToString()),
                    DelIns op => HasNonEvenRun(op.Del.ToString()) || HasNonEvenRun(op.Ins.ToString()),
                    _ => throw new InvalidCaseException(node),
                };

                if (!containsInflatedChar)
                    continue;

                // Collects the replacement operations for the merged span, built from this node's
                // Key.Left and Key.Right.
                var modified = new EditScript(node.Key.Left, node.Key.Right);

                // An Equal contributes the same text to both sides, so merged spans can be
                // re-diffed as two plain strings.
                var (deleted, inserted) = ToTextPair(node.Value);

                // Absorbs following nodes until every weighted character's total on both sides is
                // a multiple of its weight. For example, an Equal ending in 7 form feeds at weight
                // 10 needs at least 3 more form feeds from later nodes.
                while (!HasEvenCharacters(deleted) || !HasEvenCharacters(inserted))
                {
                    node = node.Next;
                    var (nextDeleted, nextInserted) = ToTextPair(node.Value);
                    deleted += nextDeleted;
                    inserted += nextInserted;
                }

                // Deflating makes each run a single character, so the re-diff cannot split it.
                var deletedSb = Deflate(deleted);
                var insertedSb = Deflate(inserted);

                var subDiff = SuffixAutomaton.BasicDiffExtended(deletedSb.ToString(), insertedSb.ToString(),
                    characterOptions.Sentinels, characterOptions.AdditionalWordBoundaries,
                    characterOptions.LocalCleanupStrategy, characterOptions.BlockMarkers);

                foreach (var operation in subDiff.Values)
                {
                    switch (operation)
                    {
                        case Equal op:
                            // Each result is inflated again so the replaced span stays in the same
                            // inflated form as the rest of the diff.
                            var txt = Inflate(op.Eq.ToString());
                            modified.AppendEqual(txt);
                            break;
                        case DelIns op:
                            var del = Inflate(op.Del.ToString());
                            var ins = Inflate(op.Ins.ToString());
                            modified.AppendDelIns(del, ins);
                            break;

                        default:
                            throw new InvalidCaseException(operation);
                    }
                }

                // Swaps the merged span for the re-diffed operations.
                node = diff.ReplaceRange(modified);
            }
        }

        /// <summary>
        /// Counts the run of the last character, walking backwards from the end of the text. It
        /// returns true only when that character is weighted and the run length is not a multiple
        /// of its weight, so empty text or an unweighted last character gives false.
        /// </summary>
        private bool HasNonEvenRun(string target)
        {
            if (target.Length == 0)
                return false;

            using var iterator = target.Reverse().GetEnumerator();

            iterator.MoveNext();

            var current = iterator.Current;

            if (!_charInfo.TryGetValue(current, out var multiplier))
                return false;

            var count = 1;

            while (iterator.MoveNext())
            {
                if (iterator.Current != current)
                    break;

                count++;
            }

            // For example, 13 trailing form feeds at weight 10 leave 3, which is reported as a cut
            // run.
            return (count % multiplier) != 0;
        }

        /// <summary>
        /// An Equal maps to the same text on both sides; Move or any other type throws.
        /// </summary>
        private static (string Deleted, string Inserted) ToTextPair(Operation operation)
        {
            return operation switch
            {
                Equal op => (op.Eq.ToString(), op.Eq.ToString()),
                DelIns op => (op.Del.ToString(), op.Ins.ToString()),
                _ => throw new ArgumentOutOfRangeException("op", operation, "unhandled op"),
            };
        }

        /// <summary>
        /// Checks each character's total count over the whole text, not individual runs, so it only
        /// shows that the merged span could be made of whole runs.
        /// </summary>
        private bool HasEvenCharacters(string target)
        {
            foreach (var (key, count) in new Counter<char>(target))
            {
                if (_charInfo.TryGetValue(key, out var inflatedCount) && count % inflatedCount != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
