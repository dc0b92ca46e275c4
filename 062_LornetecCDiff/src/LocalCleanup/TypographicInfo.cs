using System;
using System.Collections.Generic;

namespace Lornetec.CDiff.LocalCleanup
{
    /// <summary>
    /// Splits a piece of text into sentences and paragraphs and tells, with the help of the text
    /// around it, whether the piece starts and ends on sentence boundaries.
    ///
    /// <see cref="Sentences"/> and <see cref="Paragraphs"/> partition the piece: concatenated they
    /// give the piece back. A sentence runs up to and including its terminal punctuation (with any
    /// closing quotes or brackets) and the whitespace after it; a paragraph runs up to and
    /// including its line or paragraph break. So the first entry is the (possibly partial) first
    /// sentence and removing its length from the start of the piece removes exactly that sentence.
    /// </summary>
    internal sealed class TypographicInfo
    {
        private TypographicInfo(
            IReadOnlyList<string> sentences,
            IReadOnlyList<string> paragraphs,
            bool firstSentenceIsComplete,
            bool lastSentenceIsComplete)
        {
            Sentences = sentences;
            Paragraphs = paragraphs;
            FirstSentenceIsComplete = firstSentenceIsComplete;
            LastSentenceIsComplete = lastSentenceIsComplete;

            var complete = 0;
            for (var i = 0; i < sentences.Count; i++)
            {
                // Inner sentence boundaries are real ones; the outer two depend on the context.
                var startsAtBoundary = i > 0 || firstSentenceIsComplete;
                var endsAtBoundary = i < sentences.Count - 1 || lastSentenceIsComplete;
                if (startsAtBoundary && endsAtBoundary) complete++;
            }
            CompleteSentenceCount = complete;
        }

        public IReadOnlyList<string> Sentences { get; }

        public IReadOnlyList<string> Paragraphs { get; }

        /// <summary>The piece starts where a sentence starts.</summary>
        public bool FirstSentenceIsComplete { get; }

        /// <summary>The piece ends where a sentence ends.</summary>
        public bool LastSentenceIsComplete { get; }

        /// <summary>Number of sentences that lie wholly inside the piece.</summary>
        public int CompleteSentenceCount { get; }

        public bool IsSentenceAligned => FirstSentenceIsComplete && LastSentenceIsComplete;

        /// <param name="text">The piece.</param>
        /// <param name="before">Text directly before the piece (empty at the start of the text).</param>
        /// <param name="after">Text directly after the piece (empty at the end of the text).</param>
        public static TypographicInfo From(string text, string before, string after)
        {
            text ??= string.Empty;
            before ??= string.Empty;
            after ??= string.Empty;

            var combined = before + text + after;
            var firstComplete = IsSentenceBoundary(combined, before.Length);
            var lastComplete = IsSentenceBoundary(combined, before.Length + text.Length);

            return new TypographicInfo(SplitSentences(text), SplitParagraphs(text), firstComplete, lastComplete);
        }

        private static bool IsTerminal(char c) =>
            c == '.' || c == '!' || c == '?' || c == '…' || c == '。' || c == '！' || c == '？';

        private static bool IsCloser(char c) =>
            c == '"' || c == '\'' || c == '”' || c == '’' || c == ')' || c == ']' || c == '»' || c == '」' || c == '』';

        private static bool IsParagraphBreak(char c) =>
            c == '\n' || c == '\r' || c == '\u2029' || c == '\u2028' || c == '\v' || c == '\f';

        /// <summary>
        /// A position is a sentence boundary at either end of the text, right after a line or
        /// paragraph break, or after terminal punctuation (and closers) that is followed by
        /// whitespace, on either side of that whitespace.
        /// </summary>
        private static bool IsSentenceBoundary(string s, int position)
        {
            if (position <= 0 || position >= s.Length) return true;

            // Skip back over whitespace to the last visible character.
            var p = position - 1;
            var sawWhitespace = false;
            while (p >= 0 && char.IsWhiteSpace(s[p]))
            {
                if (IsParagraphBreak(s[p])) return true;
                sawWhitespace = true;
                p--;
            }
            if (p < 0) return true;

            // Without whitespace before the position, the next character must be whitespace, or
            // "3.14" would count as a boundary.
            if (!sawWhitespace && !char.IsWhiteSpace(s[position])) return false;

            while (p >= 0 && IsCloser(s[p])) p--;
            return p >= 0 && IsTerminal(s[p]);
        }

        private static IReadOnlyList<string> SplitSentences(string s)
        {
            var sentences = new List<string>();
            var start = 0;
            var i = 0;
            while (i < s.Length)
            {
                var c = s[i];
                if (IsParagraphBreak(c) || IsTerminal(c))
                {
                    var j = i + 1;
                    if (IsTerminal(c))
                    {
                        while (j < s.Length && (IsTerminal(s[j]) || IsCloser(s[j]))) j++;
                        // Terminal punctuation inside a word ("3.14", "e.g.x") does not end a sentence.
                        if (j < s.Length && !char.IsWhiteSpace(s[j]))
                        {
                            i = j;
                            continue;
                        }
                    }
                    while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                    sentences.Add(s.Substring(start, j - start));
                    start = j;
                    i = j;
                    continue;
                }
                i++;
            }
            if (start < s.Length) sentences.Add(s.Substring(start));
            return sentences;
        }

        private static IReadOnlyList<string> SplitParagraphs(string s)
        {
            var paragraphs = new List<string>();
            var start = 0;
            var i = 0;
            while (i < s.Length)
            {
                if (IsParagraphBreak(s[i]))
                {
                    var j = i + 1;
                    while (j < s.Length && IsParagraphBreak(s[j])) j++;
                    paragraphs.Add(s.Substring(start, j - start));
                    start = j;
                    i = j;
                    continue;
                }
                i++;
            }
            if (start < s.Length) paragraphs.Add(s.Substring(start));
            return paragraphs;
        }
    }
}
