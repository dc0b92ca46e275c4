using System.Drawing;
using System.Globalization;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// Identifies a token. The id doubles as a colour: content is shaded with the token's colour, and
/// the coloured boxes found in the rendered PDF are read back into ids with <see cref="From"/>.
/// Only the 24-bit RGB value counts; the colour is always opaque.
/// </summary>
public sealed record TokenId
{
    private TokenId(int value)
    {
        Value = value & 0xFFFFFF;
    }

    public int Value { get; }

    internal static TokenId FromValue(int value) => new(value);

    /// <summary>
    /// The id whose colour is <paramref name="colour"/>; the alpha channel is ignored.
    /// </summary>
    public static TokenId From(Color colour) => new(colour.ToArgb());

    public Color ToColour() => Color.FromArgb(unchecked((int)0xFF000000) | Value);

    /// <summary>
    /// The colour as the six hex digits a shading fill takes, e.g. "00002A".
    /// </summary>
    public string ToFill() => Value.ToString("X6", CultureInfo.InvariantCulture);

    public override string ToString() => ToFill();
}
