namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>UTF-16 scalar decoding for the math layout, fonts addressed by scalar value.</summary>
internal static class MathText
{
    /// <summary>
    /// The full scalar at <paramref name="index"/> and its UTF-16 width, two chars for a
    /// surrogate pair; an unpaired surrogate decodes as the replacement scalar U+FFFD.
    /// </summary>
    /// <param name="text">The run text.</param>
    /// <param name="index">The offset of the scalar's first char.</param>
    /// <returns>The scalar value and the number of chars it occupies.</returns>
    public static (int Scalar, int Width) TryScalarAt(string text, int index)
    {
        char first = text[index];
        // Only a high surrogate followed by a low one combines; the bounds check guards a high
        // surrogate at the end of the text.
        if (char.IsHighSurrogate(first) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]))
        {
            return (char.ConvertToUtf32(first, text[index + 1]), 2);
        }

        // A lone surrogate consumes exactly one char, so scanning loops still advance.
        return char.IsSurrogate(first) ? (0xFFFD, 1) : (first, 1);
    }

    /// <summary>The first scalar of a non-empty run, the replacement scalar for an empty one.</summary>
    /// <param name="text">The run text.</param>
    /// <returns>The leading scalar value.</returns>
    public static int FirstScalar(string text) => text.Length == 0 ? 0xFFFD : TryScalarAt(text, 0).Scalar;
}
