namespace Lornetec.Docx.Layout.Text;
/// <summary>
/// The shared UTF‑16 to scalar helper for shaped-cluster arithmetic. Both members report the number of UTF‑16 units the scalar spans.
/// </summary>
internal static class SurrogateScalar
{
    /// <summary>Decodes the scalar at <paramref name="index"/> in <paramref name="text"/>, consuming the low surrogate of a surrogate pair.</summary>
    public static (int Scalar, int Units) DecodeAt(string text, int index) => DecodeAt(text, index, text.Length);

    /// <summary>Decodes the scalar at <paramref name="index"/> in <paramref name="text"/>, consuming the low surrogate of a surrogate pair. Bounded by <paramref name="limit"/> rather than the string length, so the decode can serve positions within a longer buffer.</summary>
    public static (int Scalar, int Units) DecodeAt(string text, int index, int limit)
    {
        // A high surrogate at the limit, or one not followed by a low surrogate, is returned alone
        // as its own code unit value with a span of one.
        return char.IsHighSurrogate(text[index]) && index + 1 < limit && char.IsLowSurrogate(text[index + 1])
            ? (char.ConvertToUtf32(text, index), 2)
            : (text[index], 1);
    }
}
