/*
 * Inserts backslashes so plain text cannot be read as a change span, a bracketed vocabulary
 * marker, an inline link, a table cell break or a line-start construct. The vocabulary patterns
 * join into one bracketed alternation, which the marker pattern and the text escapers all reuse.
 * EscapePattern puts a backslash before each match, then LinkSafetyTail balances any trailing odd
 * backslash run. LinkSpans, AppendEmission and SnapCut scan text that is already escaped, where a
 * backslash always escapes exactly the next character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// Escaping that keeps document text from being read as change spans, vocabulary markers
    /// or inline links in the emitted markup.
    /// </summary>
    internal static class MarkerEscape
    {
        /// <summary>
        /// Passed to every Regex built in this class, so matching that runs too long throws
        /// RegexMatchTimeoutException instead of running on.
        /// </summary>
        internal static readonly TimeSpan MatchTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The negative lookbehind fails when an odd run of backslashes comes right before the
        /// position. For example "[" after "\" counts as escaped, but "[" after "\\" does not.
        /// </summary>
        internal const string NotEscaped = "(?<!(?<!\\\\)\\\\(?:\\\\\\\\)*)";

        /// <summary>
        /// The vocabulary markers emitted as literal label text, with the pattern that matches
        /// each marker's content.
        /// </summary>
        internal static readonly (string Raw, string Pattern)[] Vocabulary =
        {
            ("[table]", @"/?table"),
            ("[TOC]", @"/?TOC"),
            ("[c1]", @"c\d+"),
            ("[^fn1]", @"\^[^\]\s]+"),
            ("[image]", @"image(?: added| removed| replaced)?(?:: (?:\\[\s\S]|[^\\\]])*)?"),
            ("[field ", @"/?field(?: (?:\\[\s\S]|[^\\\]])*)?"),
            ("[unresolved]", @"unresolved"),
            ("[content-control", @"content-control(?: (?:\\[\s\S]|[^\\\]])*)?"),
            ("[bookmark: ", @"bookmark: (?:\\[\s\S]|[^\\\]])*"),
            ("[reflects heading edit]", @"reflects heading edit"),
            ("[content not captured]", @"content not captured"),
            ("[<<moved-to<<]", @"<<moved-to<<"),
            ("[>>moved-from>>]", @">>moved-from>>"),
            ("[table added]", @"table (?:added|removed)"),
            ("[row added]", @"row (?:added|removed)"),
            ("[cell added]", @"cell (?:added|removed)"),
            ("[column added]", @"column (?:added|removed)"),
            ("[spans ", @"spans \d+"),
            ("[comment added]", @"comment added"),
            ("[comment removed]", @"comment removed"),
            ("[resolved]", @"resolved"),
            ("[... ", @"\.\.\. \d+ characters unchanged \.\.\.")
        };

        /// <summary>
        /// Static initializers run in textual order, so Vocabulary must stay declared above this
        /// field or the join would see a null array.
        /// </summary>
        private static readonly string VocabularyAlternation =
            string.Join("|", Vocabulary.Select(entry => entry.Pattern));
        /// <summary>
        /// Wraps the alternation in literal brackets, so for example "[c12]" matches through the
        /// c\d+ entry and "[/table]" through /?table.
        /// </summary>
        private static readonly string StructuralAlternation = @"\[(?:" + VocabularyAlternation + @")\]";

        /// <summary>Matches a vocabulary marker that is not escaped.</summary>
        internal static readonly string StructuralMarkerPattern = NotEscaped + StructuralAlternation;

        /// <summary>Matches an unescaped change span.</summary>
        internal const string ChangeSpanPattern = NotEscaped + @"\{([-+])(?:\\[\s\S]|\{\1(?:\\[\s\S]|[^\\])*?\1\}|[^\\])*?\1\}";

        /// <summary>
        /// Matches the span openers "{-" and "{+", the closers "-}" and "+}", the link start "](",
        /// and any full vocabulary marker.
        /// </summary>
        private static readonly string LinkQueueAlternation = @"\{[-+]|[-+]\}|\]\(|" + StructuralAlternation;
        /// <summary>
        /// Matches every "]" instead of only "](", since a bare "]" inside link text would end the
        /// text too early.
        /// </summary>
        private static readonly string EnclosureAlternation = @"\{[-+]|[-+]\}|\]|" + StructuralAlternation;

        /// <summary>
        /// EscapeText picks an entry by (inLinkText ? 2 : 0) + (inCell ? 1 : 0). For example, a
        /// cell outside link text uses index 1, and link text inside a cell uses index 3. The
        /// odd-numbered cell variants also escape "|" and "&lt;br&gt;".
        /// </summary>
        private static readonly Regex[] TextPattern =
        {
            new Regex(LinkQueueAlternation, RegexOptions.Compiled, MatchTimeout),
            new Regex(LinkQueueAlternation + @"|\||<br>", RegexOptions.Compiled, MatchTimeout),
            new Regex(EnclosureAlternation, RegexOptions.Compiled, MatchTimeout),
            new Regex(EnclosureAlternation + @"|\||<br>", RegexOptions.Compiled, MatchTimeout)
        };

        private static readonly Regex BracketPattern = new Regex(@"\{[-+]|[-+]\}|\]", RegexOptions.Compiled, MatchTimeout);
        private static readonly Regex BracketCellPattern = new Regex(@"\{[-+]|[-+]\}|\]|\||<br>", RegexOptions.Compiled, MatchTimeout);
        /// <summary>
        /// Escapes ")" so the text cannot close a link target early.
        /// </summary>
        private static readonly Regex LinkTargetPattern = new Regex(@"\{[-+]|[-+]\}|\)", RegexOptions.Compiled, MatchTimeout);
        private static readonly Regex LinkTargetCellPattern = new Regex(@"\{[-+]|[-+]\}|\)|\||<br>", RegexOptions.Compiled, MatchTimeout);
        /// <summary>
        /// With Multiline, "^" matches at each line start. It catches lines that begin with "## ",
        /// and lines that begin with "---" followed by a space, a tab, or the end of the line (an
        /// optional "\r" is allowed before it).
        /// </summary>
        private static readonly Regex LinePattern = new Regex(@"^(?:## |---(?:[ \t]|\r?$))", RegexOptions.Compiled | RegexOptions.Multiline, MatchTimeout);

        /// <summary>
        /// Inline link spans, from the opening '[' to the closing ')', skipping escaped
        /// characters and never crossing a line break.
        /// </summary>
        internal static IEnumerable<(int Start, int End)> LinkSpans(string text)
        {
            // Acts as a stack of '[' positions that have not yet been paired.
            var opens = new List<int>();
            for (var index = 0; index < text.Length; index++)
            {
                var character = text[index];
                if (character == '\\')
                {
                    // Skips the escaped character, so "\[" and "\]" never take part in pairing.
                    index++;
                    continue;
                }
                if (character == '\r' || character == '\n')
                {
                    // Clears the stack at a line break, because a link span never crosses a line.
                    opens.Clear();
                    continue;
                }
                if (character == '[')
                {
                    opens.Add(index);
                    continue;
                }
                if (character != ']' || opens.Count == 0)
                {
                    continue;
                }
                // Pairs each ']' with the most recent open '['. The pair is popped even when no
                // '(' follows, so "[a][b](c)" yields only the span for "[b](c)".
                var open = opens[opens.Count - 1];
                opens.RemoveAt(opens.Count - 1);
                if (index + 1 < text.Length && text[index + 1] == '(')
                {
                    var close = FindLinkClose(text, index + 2);
                    if (close >= 0)
                    {
                        yield return (open, close + 1);
                        // Resumes scanning after the ')', so brackets inside the target are never
                        // paired. For example, "[a](b)" yields (0, 6), an exclusive end.
                        index = close;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first unescaped ')' at or after start on the same line, or -1.
        /// Nested parentheses are not counted.
        /// </summary>
        private static int FindLinkClose(string text, int start)
        {
            for (var index = start; index < text.Length; index++)
            {
                var character = text[index];
                if (character == '\\')
                {
                    index++;
                }
                else if (character == '\r' || character == '\n')
                {
                    return -1;
                }
                else if (character == ')')
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>True when <paramref name="chunk"/> begins with '(' and <paramref name="preceding"/> ends with an unescaped ']'.</summary>
        internal static bool NeedsParenthesisGuard(string preceding, string chunk)
        {
            return IsOpenParenthesis(chunk) && EndsWithClosingBracket(preceding);
        }

        /// <summary>Appends a chunk, inserting a backslash guard when it begins with '(' right after an unescaped ']'.</summary>
        internal static void AppendEmission(StringBuilder stream, string chunk)
        {
            if (string.IsNullOrEmpty(chunk))
            {
                return;
            }
            // Without the guard, a chunk "(x)" after a stream ending in "]" would form a link. A
            // stream ending in "\]" has an escaped bracket, so it gets no guard.
            if (IsOpenParenthesis(chunk) && StreamEndsWithFreeBracket(stream))
            {
                stream.Append('\\');
            }
            stream.Append(chunk);
        }

        private static bool IsOpenParenthesis(string value)
        {
            return value.Length > 0 && value[0] == '(';
        }

        private static bool EndsWithClosingBracket(string value)
        {
            return value.Length > 0 && value[value.Length - 1] == ']' && !EndsWithOddBackslash(value, value.Length - 1);
        }

        private static bool StreamEndsWithFreeBracket(StringBuilder value)
        {
            return value.Length > 0 && value[value.Length - 1] == ']' && !StreamEndsWithOddBackslash(value, value.Length - 1);
        }

        /// <summary>Escapes <paramref name="text"/> for the given emission context.</summary>
        internal static string EscapeText(string text, bool inCell, bool inLinkText)
        {
            return EscapePattern(TextPattern[(inLinkText ? 2 : 0) + (inCell ? 1 : 0)], text);
        }

        internal static string EscapeBracketPayload(string text, bool inCell)
        {
            return EscapePattern(inCell ? BracketCellPattern : BracketPattern, text);
        }

        internal static string EscapeLinkTarget(string text, bool inCell)
        {
            return EscapePattern(inCell ? LinkTargetCellPattern : LinkTargetPattern, text);
        }

        internal static string EscapeLineStarts(string text)
        {
            return LinePattern.Replace(text, match => "\\" + match.Value);
        }

        private static string EscapePattern(Regex pattern, string text)
        {
            var match = pattern.Match(text);
            if (!match.Success)
            {
                // Even with no match, the tail check still runs, so a trailing lone backslash
                // cannot escape whatever is emitted after this text.
                return LinkSafetyTail(text);
            }
            var output = new StringBuilder(text.Length + 8);
            var emitted = 0;
            while (match.Success)
            {
                var index = match.Index;
                output.Append(text, emitted, index - emitted);
                // When the match already follows an odd run of backslashes, one more backslash
                // turns that run into literal pairs before the new escape is added. For example,
                // "a\{+" becomes "a\\\{+".
                if (EndsWithOddBackslash(text, index))
                {
                    output.Append('\\');
                }
                output.Append('\\');
                // Setting emitted to the match start, not its end, makes the next copy include the
                // matched text right after the inserted backslash.
                emitted = index;
                // A match on the last character leaves nothing further to scan.
                if (index + 1 >= text.Length)
                {
                    break;
                }
                // The search restarts one character after the match start, so overlapping matches
                // are caught. For example, "{+}" matches "{+" at 0 and then "+}" at 1, which gives
                // "\{\+}".
                match = pattern.Match(text, index + 1);
            }
            output.Append(text, emitted, text.Length - emitted);
            return LinkSafetyTail(output.ToString());
        }

        /// <summary>
        /// Appends a backslash when the value ends with an odd run of backslashes, so the
        /// trailing backslash does not escape what follows.
        /// </summary>
        private static string LinkSafetyTail(string value)
        {
            // For example, "abc\" becomes "abc\\", while "abc\\" is returned unchanged.
            return EndsWithOddBackslash(value, value.Length) ? value + "\\" : value;
        }

        /// <summary>
        /// Moves a cut position left so that it splits neither a surrogate pair nor a
        /// backslash from the character it escapes.
        /// </summary>
        internal static int SnapCut(string text, int index)
        {
            // Clamps the index into the range 0 to text.Length, so callers can pass values out of
            // range.
            var position = index < 0 ? 0 : (index > text.Length ? text.Length : index);
            // A low surrogate at the cut means the high surrogate sits just before it, so the cut
            // moves one place left to keep the pair together.
            if (position > 0 && position < text.Length && char.IsLowSurrogate(text[position]))
            {
                position--;
            }
            // An odd backslash run right before the cut means its last backslash escapes the
            // character at the cut, so the cut moves before that backslash. For example, in "a\b"
            // index 2 becomes 1.
            if (position > 0 && EndsWithOddBackslash(text, position))
            {
                position--;
            }
            return position;
        }

        /// <summary>
        /// Counts only the backslashes directly before end. A string with none returns false.
        /// </summary>
        private static bool EndsWithOddBackslash(string value, int end)
        {
            var count = 0;
            for (var index = end - 1; index >= 0 && value[index] == '\\'; index--)
            {
                count++;
            }
            return count % 2 != 0;
        }

        /// <summary>
        /// Does the same count as EndsWithOddBackslash, but reads from a StringBuilder so the
        /// stream is never turned into a string.
        /// </summary>
        private static bool StreamEndsWithOddBackslash(StringBuilder value, int end)
        {
            var count = 0;
            for (var index = end - 1; index >= 0 && value[index] == '\\'; index--)
            {
                count++;
            }
            return count % 2 != 0;
        }
    }
}
