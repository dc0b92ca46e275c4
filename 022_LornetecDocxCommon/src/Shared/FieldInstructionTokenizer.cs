/*
 * Splits a field instruction string into tokens one at a time, as a string enumerator. MoveNext
 * skips whitespace after the previous token, then picks the token's end from its first character:
 * a backslash with a following character gives a two-character switch, a double quote runs to the
 * closing quote, a digit or a period-and-digit reads a number, and anything else runs to
 * whitespace or a quote. The only state is the pair _tokenStart and _tokenEnd, which Current
 * slices between and which IsNextTokenValue moves past whitespace.
 */
using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Common.Shared
{
    internal sealed class FieldInstructionTokenizer :
        IEnumerator<string>
    {
        private readonly string _instrText;
        private int _tokenStart;
        private int _tokenEnd;

        public FieldInstructionTokenizer(string instrText)
        {
            _instrText = instrText;
        }

        public bool MoveNext()
        {
            SkipWhitespace();
            if (_tokenStart == _instrText.Length)
            {
                return false;
            }
            var position = _tokenStart;

            switch (_instrText[position])
            {
                // A backslash that is the last character fails this guard and falls to the default
                // case, where FindPlainTokenEnd returns the text length, so it becomes a
                // one-character token.
                case '\\' when (position + 1) != _instrText.Length:
                    position += 2;
                    break;
                case '"':
                    // The quotes stay part of the token, so the value "a b" is returned with its
                    // quotes.
                    position = FindQuotedTokenEnd(position);
                    break;
                default:
                    if (char.IsDigit(_instrText[position]))
                    {
                        position = FindNumberTokenEnd(position);
                        break;
                    }
                    
                    // A token made of a period followed by digits is read as a single
                    // numeric token.
                    if (_instrText[position] == '.')
                    {
                        // For example ".5" becomes one token, while a lone "." or ".x" is read as
                        // a plain token.
                        if ((position + 1) < _instrText.Length && char.IsDigit(_instrText[position + 1]))
                        {
                            if (!TryReadFraction(position, out var fractionEnd))
                            {
                                throw new InvalidOperationException(
                                    "Parsing numeric token unexpectedly failed");
                            }

                            position = fractionEnd;
                            break;
                        }
                    }

                    // For example, in abc\"x def the backslash shields the quote, so the token is
                    // abc\"x.
                    position = FindPlainTokenEnd(position);
                    break;
            }

            _tokenEnd = position;
            return true;
        }

        public bool IsNextTokenValue()
        {
            SkipWhitespace();
            // Quoted strings and numbers count as values; only switches starting with a backslash
            // do not. The peek moves past whitespace but consumes no token.
            return (
                (_tokenStart < _instrText.Length)
                && (_instrText[_tokenStart] != '\\')
            );
        }

        private void SkipWhitespace()
        {
            var position = _tokenEnd;

            while ((position < _instrText.Length) && (char.IsWhiteSpace(_instrText[position])))
            {
                position++;
            }

            // Both markers are set equal, so Current throws until the next MoveNext sets a token
            // end.
            _tokenStart = _tokenEnd = position;
        }

        #region IEnumerator

        public string Current
        {
            get
            {
                // Start equals end before the first MoveNext, after Reset, after the text is
                // exhausted, or after IsNextTokenValue.
                if (_tokenStart >= _tokenEnd)
                {
                    throw new InvalidOperationException("Enumeration is not positioned on a valid token.");
                }
                
                return _instrText.Substring(_tokenStart, (_tokenEnd - _tokenStart));
            }
        }

        object System.Collections.IEnumerator.Current => Current;

        public void Reset()
        {
            _tokenStart = 0;
            _tokenEnd = 0;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion

        private int FindQuotedTokenEnd(int textFrom)
        {
            // A backslash skips the following character, so an escaped quote does not close the
            // string. A string with no closing quote runs to the end of the text.
            for (var index = (textFrom + 1); index < _instrText.Length; index++)
            {
                switch (_instrText[index])
                {
                    case '\\':
                        index++;
                        break;
                    case '"':
                        return (index + 1);
                }
            }

            return (_instrText.Length);
        }

        private int FindPlainTokenEnd(int textFrom)
        {
            // The first character is always part of the token. Scanning begins after it, so a
            // leading character that would end a token cannot make it empty.
            for (var index = (textFrom + 1); index < _instrText.Length; index++)
            {
                var current = _instrText[index];

                if (current == '\\')
                {
                    index++;
                    continue;
                }

                if (current == '"' || char.IsWhiteSpace(current))
                {
                    return index;
                }
            }

            return _instrText.Length;
        }

        private int FindNumberTokenEnd(int textFrom)
        {
            Assert.That(char.IsDigit(_instrText[textFrom]), "char.IsDigit(_instrText[textFrom])");

            var index = textFrom + 1;

            for (;
                index < _instrText.Length && char.IsDigit(_instrText[index]);
                index++)
            {
            }

            // "12.5" is one token. "12." keeps its trailing period because no digit follows it.
            // "1.2.3" yields "1.2" and then ".3" on the next call.
            if ((index < _instrText.Length) && (_instrText[index] == '.'))
            {
                if (TryReadFraction(index, out var fractionEnd))
                {
                    return fractionEnd;
                }
                
                return index + 1;
            }

            return index;
        }

        /// <summary>
        /// Succeeds only when textFrom holds a period followed by a digit. On success fractionEnd
        /// is just past the last digit; otherwise it is textFrom, unchanged.
        /// </summary>
        private bool TryReadFraction(int textFrom, out int fractionEnd)
        {
            if (
                ((textFrom + 1) < _instrText.Length)
                && (_instrText[textFrom] == '.')
                && (char.IsDigit(_instrText[textFrom + 1]))
            )
            {
                var index = (textFrom + 2);

                for (;
                    index < _instrText.Length && char.IsDigit(_instrText[index]);
                    index++)
                {
                }

                fractionEnd = index;
                return true;
            }

            fractionEnd = textFrom;
            return false;
        }
    }
}
