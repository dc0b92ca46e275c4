using System;

namespace FieldCodes
{
    /// <summary>
    /// A quick tokenizer that iteratively breaks a set of arguments for an instrText string into substrings.  This
    /// handles both quote characters and escaped strings.
    /// </summary>
    internal class FieldCodeTokenizer : System.Collections.Generic.IEnumerator<string>
    {
        private readonly string _instrText;
        private int _tokenStart;
        private int _tokenEnd;

        public FieldCodeTokenizer(string instrText) : base()
        {
            _instrText = instrText;
        }

        /// <summary>
        /// Advances the Collection to the next element in the collection.
        /// </summary>
        /// <returns>True if there is an item in the collection, false if not.</returns>
        public bool MoveNext()
        {
            SkipWhitespace();

            // Empty or all-whitespace text yields no tokens.
            if (_tokenStart == _instrText.Length)
            {
                return false;
            }

            int currentPosition = _tokenStart;
            char currentChar = _instrText[currentPosition];
            if (currentChar == '"')
            {
                int quotedEnd;
                if (!FindQuotedStringEnd(currentPosition, out quotedEnd))
                {
                    return false;
                }
                currentPosition = quotedEnd;
            }
            else if (currentChar == '\\')
            {
                // A backslash token is always two characters, the backslash and whatever follows
                // it. A lone trailing backslash ends enumeration instead of yielding a
                // one-character token.
                if (++currentPosition == _instrText.Length)
                {
                    return false;
                }
                // For " MERGEFIELD Name \* MERGEFORMAT" the tokens are "MERGEFIELD", "Name", "\*",
                // "MERGEFORMAT".
                currentPosition++;
            }
            else
            {
                int argumentEnd;
                if (!FindArgumentEnd(currentPosition, out argumentEnd))
                {
                    return false;
                }
                currentPosition = argumentEnd;
            }

            _tokenEnd = currentPosition;
            return true;
        }

        /// <summary>
        /// Checks if there is a next argument that is not a switch (does not begin with a backslash).
        /// </summary>
        /// <returns>True if the next argument exists and is not a switch, false otherwise.</returns>
        public bool HasPlainText()
        {
            // This only moves past whitespace, so a following MoveNext still returns the same
            // token.
            SkipWhitespace();

            return _tokenStart < _instrText.Length && _instrText[_tokenStart] != '\\';
        }

        /// <summary>
        /// Progresses the two cursors past any whitespace characters.
        /// </summary>
        /// <remarks>The separation of <see cref="_tokenStart"/> and <see cref="_tokenEnd"/>
        /// allows us to always and without additional memory output the last string we detected, rather than the next
        /// string.</remarks>
        private void SkipWhitespace()
        {
            // Scanning starts at the end of the last token, so each call moves past the token just
            // returned.
            int currentSpot = _tokenEnd;
            while (currentSpot < _instrText.Length && char.IsWhiteSpace(_instrText[currentSpot]))
            {
                currentSpot++;
            }

            // Collapsing both cursors to one spot is what makes Current throw until MoveNext sets
            // a new end.
            _tokenStart = _tokenEnd = currentSpot;
        }

        /// <summary>
        /// Gets the element in the collection at the current position of the enumerator.
        /// </summary>
        public string Current
        {
            get
            {
                // Before the first MoveNext, after Reset, and after MoveNext returns false, the
                // cursors are equal.
                if (_tokenStart >= _tokenEnd)
                {
                    throw new InvalidOperationException("Enumeration is not positioned on a valid token.");
                }
                return _instrText.Substring(_tokenStart, _tokenEnd - _tokenStart);
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset()
        {
            _tokenStart = 0;
            _tokenEnd = 0;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // No unmanaged state is held, so disposing only suppresses finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finds the end of a quoted string, or throws an exception if no such string exists. Will skip escaped
        /// sequences.  String must begin with " character at currentIndex.
        /// </summary>
        /// <remarks>In the event that the string is not a valid quoted string, we throw rather than returning the last
        /// position, or returning the rest of the string.</remarks>
        /// <param name="startIndex">The starting position of something (of unknown type) that should be a quoted string.</param>
        /// <param name="endIndex">Outparam, where is the end position of the quoted string.</param>
        /// <returns>True once the closing quote has been found.</returns>
        private bool FindQuotedStringEnd(int startIndex, out int endIndex)
        {
            // Note the starting place is a sanity check, we intentionally start at the next spot.
            int index = startIndex + 1;
            for (; index < _instrText.Length; index++)
            {
                char character = _instrText[index];
                if (character == '"')
                {
                    // The end is exclusive and past the closing quote, so the token keeps both
                    // quote characters.
                    endIndex = index + 1;
                    return true;
                }
                else if (character == '\\')
                {
                    // Stepping over the escaped character keeps a \" inside quotes from closing
                    // the string.
                    index++;
                }
            }

            // Reaching the end of the text without a closing quote throws rather than returning
            // false.
            throw new InvalidOperationException("Found unmatched \" in instrText " + _instrText);
        }

        /// <summary>
        /// The first character is known not to be whitespace, a quote or a backslash, so scanning
        /// starts one past it. Running off the end ends the argument at the text length.
        /// </summary>
        private bool FindArgumentEnd(int startIndex, out int endIndex)
        {
            // Note the starting place is a sanity check, we intentionally start on the next character.
            for (int index = startIndex + 1; index < _instrText.Length; index++)
            {
                char character = _instrText[index];
                // The backslash is not consumed, so a switch written directly after an argument
                // becomes its own token.
                if (character == '\\' || char.IsWhiteSpace(character))
                {
                    endIndex = index;
                    return true;
                }
                // A quote inside an unquoted argument is an error, not the start of a new token.
                if (character == '"')
                {
                    throw new InvalidOperationException("Encountered unexpected \" in instrText " + _instrText);
                }
            }

            endIndex = _instrText.Length;
            return true;
        }
    }
}
