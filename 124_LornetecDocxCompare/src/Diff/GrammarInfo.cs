using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using System.Linq;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff
{
    /// <summary>
    /// Splits one side of a replacement into chunks whose boundaries depend on the unchanged text
    /// around it. Each chunk is computed lazily once and cached, so an empty string result is
    /// cached too.
    /// </summary>
    internal class GrammarInfo
    {
        private readonly string _text;
        private readonly int _index;

        /// <summary>
        /// The full text from which the input <see cref="_text"/> was removed, including <see cref="_text"/>.
        /// </summary>
        private readonly string _combined;
        private readonly char[] _paragraphDelimiters;
        private readonly char[] _wordOrParagraphDelimiters;

        private string _firstWordChunk;
        private string _firstSentenceChunk;
        private string _firstParagraphChunk;
        private string _lastWordChunk;
        private string _lastSentenceChunk;
        private string _lastParagraphChunk;
        private string _middle;

        public GrammarInfo(
            [CanBeNull]
            string prev,
            string text,
            [CanBeNull]
            string next,
            ExtendedCharacterOptions characterOptions = null)
        {
            var grammarAgnosticCharacters = characterOptions?.CharacterOptions?.GrammarAgnosticCharacters
                                            ?? Array.Empty<char>();
            _paragraphDelimiters =
                characterOptions?.CharacterOptions?.ParagraphDelimiters
                ?? new[] { CharCode.NewLine };

            // Label-based character exclusion.
            prev = prev?.Where(_ => !grammarAgnosticCharacters.Contains(_)).StringConcat();
            next = next?.Where(_ => !grammarAgnosticCharacters.Contains(_)).StringConcat();
            // A paragraph delimiter at the start of next cuts it off entirely, so no suffix chunk
            // ever reaches across a paragraph end.
            next = next?.Length > 0 && next[0].IsAnyOf(_paragraphDelimiters) ? null : next;

            _text = text;
            // _index is where _text starts inside _combined; with no prev it is 0 and every First*
            // chunk is empty.
            _index = prev?.Length ?? 0;
            // A null prev or next concatenates as empty, so _combined is at least as long as
            // _text.
            _combined = prev + text + next;
            _wordOrParagraphDelimiters = characterOptions?.WordOrParagraphDelimiters
                                         ?? _paragraphDelimiters.Concat(ExtendedCharacterOptions.DefaultWordDelimiters)
                                             .ToArray();
        }

        /// <summary>
        /// Prefix of <see cref="_text"/> that requires the LAST CHARACTER OF PREV in order to be calculated.
        /// Can transitively include chunks of later parts of <see cref="_text"/>.
        /// </summary>
        public string FirstWordChunk => _firstWordChunk ?? (_firstWordChunk = GetFirstWordChunk());

        private string GetFirstWordChunk()
        {
            if (_index == 0)
            {
                return string.Empty;
            }

            // Only a letter-or-digit pair across the boundary means prev and text share a word; a
            // space or punctuation there leaves no first word chunk.
            if (!SplitsWord(_combined[_index - 1], _combined[_index]))
            {
                return string.Empty;
            }

            // A result of -1 (no delimiter after _index) counts as the end of _combined, and the
            // check below then returns the whole text.
            var firstWordEnd = _combined.IndexOfAny(_wordOrParagraphDelimiters, _index);
            var firstWordEndIndex = (firstWordEnd == -1 ? _combined.Length : firstWordEnd) - _index;
            // Take with a negative or zero count yields nothing, so such a chunk holds no letter
            // and counts as empty.
            if (!_text.Take(firstWordEndIndex).Any(char.IsLetterOrDigit))
            {
                return string.Empty; // Trailing whitespace matters, but not as grammar exception.
            }

            if (0 >= firstWordEndIndex || firstWordEndIndex >= _text.Length)
            {
                return _text;
            }

            // The word chunk stops early at a sentence break, e.g. a dot followed by a parenthesis
            // inside the word.
            return _text.Take(firstWordEndIndex)
                .TakeWhile((_, ix) => !IsSentenceBreak(_combined, _index + ix))
                .StringConcat();
        }

        /// <summary>
        /// Prefix of <see cref="_text"/> that requires the LAST CHARACTER OF PREV in order to be calculated.
        /// Can transitively include chunks of later parts of <see cref="_text"/>.
        /// </summary>
        public string FirstSentenceChunk => _firstSentenceChunk ?? (_firstSentenceChunk = GetFirstSentenceChunk());

        private string GetFirstSentenceChunk()
        {
            /*
             * N:
             * ..[A].?Be|<newline>|.?Pa[][][][][][][][][][][][][][].|[E]<newline>
             * ^  ^^^^   ^^               ^_________^Abc[.]^^^^^^^^^^^^^^^
             */

            if (_index == 0)
            {
                return string.Empty;
            }

            // _index is already known to be positive here, so the first condition always holds.
            if (_index > 0 && IsSentenceBreak(_combined, _index - 1))
            {
                return string.Empty;
            }

            for (var i = 0; i < _text.Length; i++)
            {
                if (IsSentenceBreak(_combined, _index + i))
                {
                    // The sentence chunk starts after the word chunk; raising i to that length
                    // keeps Substring from getting a negative count.
                    var length = FirstWordChunk.Length;
                    // If chunk starts in a punctuation which is also a sentence break,
                    // include this punctuation mark in the chunk to obey rules that
                    // are only applicable if 'Abc.' or '.Abc' are grammar-first elements.
                    i = System.Math.Max(i, length);
                    return _text.Substring(length, i - length);
                }
            }

            // With no sentence break in text, everything between the two word chunks is one
            // sentence chunk.
            var firstChunkLength = FirstWordChunk.Length;
            var lastChunkLength = LastWordChunk.Length;
            return _text.Substring(firstChunkLength, _text.Length - firstChunkLength - lastChunkLength);
        }

        /// <summary>
        /// Prefix of <see cref="_text"/> that requires the LAST CHARACTER OF PREV in order to be calculated.
        /// Can transitively include chunks of later parts of <see cref="_text"/>.
        /// </summary>
        public string FirstParagraphChunk => _firstParagraphChunk ?? (_firstParagraphChunk = GetFirstParagraphChunk());

        private string GetFirstParagraphChunk()
        {
            /*
             * [F]<newline>|<newline>|<newline>|Be|<newline>|.?Pa[][][][][][][][][][][][][][].|[E]<newline>
             *            ^    ^^    ^    ^^    ^             ^           ^^^^^^^^^^^^^^^^^^^ 
             */

            if (_index == 0)
            {
                return string.Empty;
            }

            // If prev already ends a paragraph, text starts a new one and nothing before its first
            // delimiter belongs to the previous paragraph.
            if (_combined[_index - 1].IsAnyOf(_paragraphDelimiters))
            {
                return string.Empty;
            }

            var firstNewLine = _text.IndexOfAny(_paragraphDelimiters);
            if (firstNewLine == -1)
            {
                return string.Empty;
            }

            var length = FirstWordChunk.Length + FirstSentenceChunk.Length;
            // The paragraph chunk covers only what lies between the word and sentence chunks and
            // the first delimiter; the delimiter itself stays in the middle.
            if (firstNewLine > length)
            {
                return _text.Substring(length, firstNewLine - length);
            }

            return string.Empty;
        }

        /// <summary>
        /// Suffix of <see cref="_text"/> that requires the FIRST CHARACTER OF NEXT in order to be calculated.
        /// Can transitively include chunks of earlier parts of <see cref="_text"/>.
        /// </summary>
        public string LastWordChunk => _lastWordChunk ?? (_lastWordChunk = GetLastWordChunk());

        private string GetLastWordChunk()
        {
            /*
             * [T][E...]
             * ^  ^^ ^ ^
             */

            var endIndex = _index + _text.Length;
            if (endIndex == _combined.Length)
            {
                return string.Empty;
            }

            // Is there actually a word split to this text?
            if (!SplitsWord(_combined[endIndex - 1], _combined[endIndex]))
            {
                return string.Empty;
            }

            // Position of the last delimiter before the end, relative to _text; -1 means none
            // inside text or before it, below -1 means one only in prev.
            var lastWordBreakIndex = _combined.LastIndexOfAny(_wordOrParagraphDelimiters, endIndex - 1) - _index;

            // FirstWordChunk matches.
            var firstWordChunkLength = FirstWordChunk.Length;
            // A last word chunk ending before the first word chunk's end would overlap it, so the
            // first word chunk takes precedence.
            if (firstWordChunkLength > 0 && lastWordBreakIndex < firstWordChunkLength)
            {
                return string.Empty;
            }

            // Edge case: no word break in the text and nothing before it.
            if (lastWordBreakIndex == -1 && _index == 0)
            {
                return _text; // 'Hello' -> 'Goodbye' test case.
            }

            // Skip with a negative count skips nothing, so a delimiter found only in prev still
            // makes the whole text the candidate.
            if (!_text.Skip(lastWordBreakIndex + 1).Any(char.IsLetterOrDigit))
            {
                return string.Empty; // Trailing whitespace matters, but not as grammar exception.
            }

            // A delimiter in prev or as the last character of text leaves no separate last word to
            // take.
            if (0 > lastWordBreakIndex || lastWordBreakIndex >= _text.Length - 1)
            {
                return string.Empty;
            }

            for (var i = _text.Length - 1; i >= lastWordBreakIndex + 1; i--)
            {
                if (IsSentenceBreak(_combined, _index + i))
                {
                    // The break character stays outside the chunk, so the chunk is only the text
                    // after it.
                    return _text.Substring(i + 1); // NOTE: '+ 1'!
                }
            }

            return _text.Substring(lastWordBreakIndex + 1);
        }

        /// <summary>
        /// Suffix of <see cref="_text"/> that requires the FIRST CHARACTER OF NEXT in order to be calculated.
        /// Can transitively include chunks of earlier parts of <see cref="_text"/>.
        /// </summary>
        public string LastSentenceChunk => _lastSentenceChunk ?? (_lastSentenceChunk = GetLastSentenceChunk());

        private string GetLastSentenceChunk()
        {
            /*
             * [T][E...]
             * ^  ^^ ^ ^
             */

            var endIndex = _index + _text.Length;
            Assert.That(_combined.Length >= endIndex, "_combined.Length >= endIndex");
            if (_combined.Length == endIndex)
            {
                return string.Empty;
            }

            // Next starting a new sentence means text's tail does not continue into next, so there
            // is no last sentence chunk.
            if (IsSentenceBreak(_combined, endIndex))
            {
                return string.Empty;
            }

            for (var i = _text.Length - 1; i >= 0; i--)
            {
                if (IsSentenceBreak(_combined, _index + i))
                {
                    // A break found here must lie after the prefix chunks, or the chunks would
                    // overlap and Middle would go negative.
                    Assert.That(
                        i >= FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length,
                        "i >= FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length");

                    // In this case, the last index of LastSentenceChunk starts
                    // with a punctuation, so include this mark in the chunk to
                    // obey rules that are only applicable if 'Abc.' or '.Abc' are grammar-last elements.
                    var lastSentenceChunk = _text.Substring(i, _text.Length - i - LastWordChunk.Length);
                    // A tail of only punctuation or spaces is left to Middle rather than treated
                    // as a sentence.
                    if (!lastSentenceChunk.Any(char.IsLetterOrDigit))
                    {
                        return string.Empty;
                    }

                    return lastSentenceChunk;
                }
            }

            // Avoids returning a reference to _text
            return _index == 0 ? _text.Substring(0, _text.Length - LastWordChunk.Length) : string.Empty;
        }

        /// <summary>
        /// Suffix of <see cref="_text"/> that requires the FIRST CHARACTER OF NEXT in order to be calculated.
        /// Can transitively include chunks of earlier parts of <see cref="_text"/>.
        /// </summary>
        public string LastParagraphChunk => _lastParagraphChunk ?? (_lastParagraphChunk = GetLastParagraphChunk());

        private string GetLastParagraphChunk()
        {
            /*
             * Last paragraph chunk is how much of the last line directly prior to a paragraph split
             * is actually part of this paragraphs, and how much is actually the first line of the next paragraph.
             *
             * A[.]Pa[][][][][][][][][][][][][]|.?Tr.?e|<newline>[<newline>|<newline>|T][E|at|<newline>|T]<newline>
             *                  ^^^^^^^^^^^^^^^>^     ^                                    ^^^^^^^^^^^^^^^^^^^
             *                  ^               ^     ^                                                      ^
             */

            var i = _index + _text.Length;
            if (i == _combined.Length)
            {
                return string.Empty;
            }

            var lastNewLine = _text.LastIndexOfAny(_paragraphDelimiters);
            // The paragraph chunk ends where the sentence and word chunks begin, so those are
            // removed from its length.
            var length = LastSentenceChunk.Length + LastWordChunk.Length;
            if (lastNewLine == -1)
            {
                // Avoids returning a reference to _text
                return _index == 0 ? _text.Substring(0, _text.Length - length) : string.Empty;
            }

            Assert.That(
                lastNewLine >= FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length - 1,
                "i >= FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length - 1");

            // The chunk begins after the last delimiter, e.g. text "ab\ncd" with no sentence or
            // word chunks gives "cd".
            return _text.Substring(lastNewLine + 1, _text.Length - lastNewLine - length - 1);
        }

        /// <summary>
        /// Chunk of <see cref="_text"/> that is guaranteed to be both the suffix of previous
        /// and the prefix of next. Middle is the 'known' text of this particular instance of text passed in.
        /// </summary>
        public string Middle => _middle ?? (_middle = GetMiddle());

        private string GetMiddle()
        {
            var prefixChunksTotalLength = FirstWordChunk.Length + FirstSentenceChunk.Length + FirstParagraphChunk.Length;
            var suffixChunksTotalLength = LastWordChunk.Length + LastSentenceChunk.Length + LastParagraphChunk.Length;
            // Prefix and suffix chunks must not overlap; Substring would throw on a negative
            // length.
            Assert.That(_text.Length >= prefixChunksTotalLength + suffixChunksTotalLength, "_text.Length >= i + j");
            
            return _text.Substring(
                prefixChunksTotalLength,
                _text.Length - prefixChunksTotalLength - suffixChunksTotalLength);
        }
        
        private bool SplitsWord(char prev, char next) =>
            char.IsLetterOrDigit(prev) &&
            char.IsLetterOrDigit(next) &&
            !_wordOrParagraphDelimiters.Contains(prev) &&
            !_wordOrParagraphDelimiters.Contains(next);

        /// <summary>
        /// A sentence is considered to be a SENTENCE BREAK if it fits one of the following predicates:
        /// - Text contains whitespace and follows  '(', '.', '!', '?'
        /// - Text is whitespace and contains '.', '!', '?'
        /// - Text contains whitespace and the NEXT CHARACTER matches '"' followed by a whitespace and an uppercase
        /// - Text contains whitespace directly following a paragraph symbol (e.g. newline character)
        /// </summary>
        private bool IsSentenceBreak(string text, int index)
        {
            // Callers must pass an index inside text; index - 1 and index + 1 are read below.
            Assert.That(0 <= index && index < text.Length, "0 <= index && index < text.Length");

            if (index > 0 && text[index - 1].IsAnyOf(_paragraphDelimiters))
            {
                return true;
            }

            if (!char.IsWhiteSpace(text[index]))
            {
                // A non-whitespace character is a break only as a dot directly before an opening
                // parenthesis.
                return index + 1 < text.Length &&
                    text[index] == CharCode.Dot &&
                    text[index + 1].IsAnyOf(CharCode.OpenParenthesis);
            }

            if (text[index] == CharCode.Tab)
            {
                return true;
            }

            if (index == 0)
            {
                return true;
            }

            if (text[index - 1].IsAnyOf(CharCode.SentenceTerminals))
            {
                return true;
            }

            // Checked before the dot rule because the character before a closing quote can itself
            // be a dot.
            if (text[index - 1].IsAnyOf(CharCode.CloseQuotation))
            {
                // Edge cases: This makes '"Cheese!" they said.' correctly register 'Cheese!"' as a complete sentence.
                // Has to happen before '.' since previous could be '.'.
                return index < 2 ||
                       index == text.Length - 1 ||
                       (char.IsUpper(text[index + 1]) && (text[index - 2] == '.' || text[index - 2].IsAnyOf(CharCode.SentenceTerminals)) );
            }

            if (text[index - 1] != CharCode.Dot)
            {
                return false;
            }

            if (index == text.Length - 1)
            {
                return true;
            }

            if (char.IsLower(text[index + 1]))
            {
                return false;
            }

            // Catches "Mr. X", "Ms. X" and "Dr. X": the title starts three characters before the
            // space.
            if (index >= 3)
            {
                var commonExceptionSpan = text.AsSpan(index - 3);
                foreach (var exception in new[] { "Mr", "Ms", "Dr" })
                {
                    if (commonExceptionSpan.StartsWith(exception.AsSpan()))
                    {
                        return false;
                    }
                }
            }

            if (index >= 4)
            {
                var commonExceptionSpan = text.AsSpan(index - 4);
                foreach (var exception in new[] { "Mrs", "e.g", "i.e" })
                {
                    if (commonExceptionSpan.StartsWith(exception.AsSpan()))
                    {
                        return false;
                    }
                }
            }

            // A lone capital followed by a dot, like an initial in "J. Smith", is not a sentence
            // end.
            if (index >= 3)
            {
                var delimiter = text[index - 3];
                if (char.IsUpper(text[index - 2]) && delimiter.IsAnyOf(CharCode.Space, CharCode.Dot))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
