/*
 * Maps each pair of a character and its parent-chain hash to one special character, cached so that
 * both TreeEncoders sharing this context encode equal text under the same container types
 * identically.
 */
using Lornetec.Docx.Compare.Utils;
using System;
using System.Collections.Generic;

namespace Lornetec.Docx.Compare.Math;

internal sealed class TreeEncoderContext : IDisposable
{
    private readonly SpecialCharacterManager _specialCharacterManager;
    private readonly Dictionary<(char Character, int Hash), char> _characterTable;

    public TreeEncoderContext()
    {
        _specialCharacterManager = new SpecialCharacterManager();
        _characterTable = new Dictionary<(char Character, int Hash), char>();
    }

    public char GetCharacter(char c, int hash)
    {
        if (!_characterTable.TryGetValue((c, hash), out var character))
        {
            // An unseen pair takes the manager's next character, and later lookups reuse it.
            return _characterTable[(c, hash)] = _specialCharacterManager.GetNextSpecialCharacter<TreeEncoderContext>();
        }

        return character;
    }
    
    /// <inheritdoc />
    public void Dispose()
    {
        _specialCharacterManager.Dispose();
    }
}
