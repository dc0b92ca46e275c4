using System.Drawing;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// Hands out token ids for one change-list build, counting up from 1, and tells which rendered
/// colours are ids it handed out.
/// </summary>
public sealed class TokenIdManager
{
    private int _lastId;

    public TokenId GetNextTokenId()
    {
        _lastId++;
        return TokenId.FromValue(_lastId);
    }

    /// <summary>
    /// A colour marks a token only when it is opaque and its RGB value is an id already handed
    /// out; any other colour on the page is ordinary content.
    /// </summary>
    public bool IsValidColour(Color colour)
    {
        if (colour.A != 255)
        {
            return false;
        }

        var value = colour.ToArgb() & 0xFFFFFF;
        return value >= 1 && value <= _lastId;
    }
}
