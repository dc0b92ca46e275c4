/*
 * Assigns each distinct key its own character, drawn in order from the Basic Multilingual Plane,
 * skipping any character already marked as in use. Every assigned character is added to the in-use
 * set, so it is never handed out again. FromCharactersInUse registers the given texts through
 * AddInUseCharacters before any assignment happens. All assigned characters can be read back as a
 * cached array.
 */
#pragma warning disable

namespace Lornetec.Html.Compare.Utils
{
    using Lornetec.Utilities.NetStandard.Collections;
    using Lornetec.Utilities.NetStandard.Chars;
    using System.Collections.Generic;
    using System.Linq;
    using System;

    internal sealed partial class UniqueCharacterManager : IDisposable
    {
        /// <summary>
        /// One enumerator is advanced across all calls, so characters that are passed over are
        /// never offered again.
        /// </summary>
        private readonly
            IEnumerator<char>
            specialCharactersProvider;

        private readonly HashSet<char> charactersInUse;

        private readonly DefaultDictionary<object, char> specialCharacters;

        /// <summary>
        /// Cleared whenever a new key is assigned, so it is rebuilt on the next read.
        /// </summary>
        private char[]? allSpecialCharactersArrayCache;

        public UniqueCharacterManager()
        {
            specialCharactersProvider = UnicodeRange.BasicMultilingualPlane.GetEnumerator();
            charactersInUse = new HashSet<char>();
            specialCharacters = new DefaultDictionary<object, char>();
        }

        private HashSet<char> CharactersInUse => charactersInUse;

        public static UniqueCharacterManager FromCharactersInUse(params string[] text)
        {
            var toReturn = new UniqueCharacterManager();
            toReturn.AddInUseCharacters(text);
            return toReturn;
        }

        public char[] GetAllSpecialCharacters()
        {
            return allSpecialCharactersArrayCache
                ??= specialCharacters.Values.ToArray();
        }

        public char GetSpecialCharacterFor(object key)
        {
            // A repeated key always gets back the same character.
            if (specialCharacters.TryGetValue(key, out var returnValue))
            {
                return returnValue;
            }

            allSpecialCharactersArrayCache = null;
            return specialCharacters[key] = GetCharOrExit();
        }

        private char GetCharOrExit()
        {
            while (specialCharactersProvider.MoveNext())
            {
                var nextSpecialCharacter = specialCharactersProvider.Current;
                // Add returns false for a character already in use, which skips it, and otherwise
                // reserves it.
                if (CharactersInUse.Add(nextSpecialCharacter))
                {
                    return nextSpecialCharacter;
                }
            }

            // Reached only once the whole Basic Multilingual Plane has been used up.
            throw new InvalidOperationException(
                "Hit the end of the Basic Multilingual Plane!");
        }

        public void Dispose() => specialCharactersProvider.Dispose();
    }
}
