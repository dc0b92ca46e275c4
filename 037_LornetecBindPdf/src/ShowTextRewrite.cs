using System.Globalization;
using System.Text;
using System.Runtime;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Graphics.Operations.TextShowing;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Every show form comes out as TJ so numbers can stand in for removed glyphs. ' and " keep their
/// line move and spacing as separate T*, Tw and Tc first. TJ elements left empty are dropped.
/// </summary>
internal static class ShowTextRewrite
{
    /// <summary>
    /// Re-serializes a show operator without <paramref name="removed"/>' glyphs,
    /// pulling the advance each removed glyph would have drawn across the gap it
    /// leaves. The font never decodes - every byte comes from the content
    /// stream verbatim plus the glyphs' kerning.
    /// </summary>
    public static string Rewrite(IGraphicsStateOperation op, IReadOnlyList<MappedGlyph> removed) =>
        op switch
        {
            // TJ's (k) element numbers count array elements, which is why
            // every glyph carries its element index.
            ShowTextsWithPositioning tj => "[" + string.Join(" ",
                tj.Array.Select((token, k) =>
                    token switch
                    {
                        NumericToken adjust => Number(adjust.Double),
                        HexToken hex => Tj(
                            [.. hex.Bytes.ToArray()],
                            removed.Where(g => g.Element == k)),
                        StringToken str => Tj(
                            [.. str.GetBytes()],
                            removed.Where(g => g.Element == k)),
                        _ => throw new RefusedException(
                            "unexpectedTjElement", token.GetType().Name)
                    }).Where(e => e.Length > 0)) + "] TJ",
            ShowText tj => "[" + Tj(
                Bytes(tj.Text, tj.Bytes),
                removed) + "] TJ",
            MoveToNextLineShowText quoted => "T* [" +
                Tj(Bytes(quoted.Text, quoted.Bytes), removed) + "] TJ",
            MoveToNextLineShowTextWithSpacing doubleQuoted =>
                Number(doubleQuoted.WordSpacing) + " Tw " +
                Number(doubleQuoted.CharacterSpacing) + " Tc T* [" +
                Tj(Bytes(doubleQuoted.Text, doubleQuoted.Bytes), removed) + "] TJ",
            _ => throw new RefusedException("unexpectedTextOperator", op.Operator)
        };

    /// <summary>
    /// Recovers the operator's raw string bytes: the Latin-1 encoding of its
    /// text where present, the recorded bytes otherwise. A char above 0xFF
    /// cannot fold back to one byte without corrupting every remaining glyph,
    /// so such text refuses instead.
    /// </summary>
    private static byte[] Bytes(string? text, ReadOnlyMemory<byte> bytes)
    {
        if (text != null && text.Any(c => c > 0xFF))
        {
            throw new RefusedException("textNotBytes", null);
        }

        return text == null ? [.. bytes.ToArray()] : Encoding.Latin1.GetBytes(text);
    }

    /// <summary>
    /// One bracketed item body: remaining strings as hex, each removed glyph's
    /// kerning as a number on the gap it leaves. Consecutive removed glyphs
    /// emit one summed number, and a run left empty contributes the number
    /// alone.
    /// </summary>
    private static string Tj(byte[] bytes, IEnumerable<MappedGlyph> removed)
    {
        var items = new List<string>();
        // Index of the first byte not yet copied or consumed by a removed glyph.
        int keep = 0;
        double? pending = null;

        // Sorting by start lets one forward pass detect overlaps. A zero-length glyph also
        // refuses.
        foreach (MappedGlyph g in removed.OrderBy(g => g.Start))
        {
            // Overlapping codes or a length the string doesn't have: the
            // glyph position does not address these bytes, refuse.
            if (g.Start < keep || g.Start + g.Length > bytes.Length || g.Length <= 0)
            {
                throw new RefusedException("glyphBytesOutOfRange", null);
            }

            // Example: bytes 41 42 43 with the middle glyph removed at kern 600 give "<41> 600
            // <43>".
            if (g.Start > keep)
            {
                // The pending number has to land before the kept bytes, at the gap it fills.
                Flush(items, ref pending);
                items.Add(Hex(bytes.AsSpan(keep, (int)(g.Start - keep))));
            }

            // Adjacent removed glyphs sum, so kerns 500 and 250 become one 750.
            pending = (pending ?? 0) + g.Kern;
            keep = (int)(g.Start + g.Length);
        }

        if (keep < bytes.Length)
        {
            Flush(items, ref pending);
            items.Add(Hex(bytes.AsSpan(keep)));
        }

        // Pending is flushed here and never carried into the next TJ element. A fully removed
        // string yields its number alone.
        Flush(items, ref pending);
        return string.Join(" ", items);
    }

    private static string Hex(ReadOnlySpan<byte> bytes) =>
        "<" + Convert.ToHexString(bytes) + ">";

    public static string Number(double value)
    {
        // Five decimals at most, e.g. 1/3 prints 0.33333. The custom format never uses exponent
        // notation.
        string s = Math.Round(value, 5).ToString("0.#####", CultureInfo.InvariantCulture);
        // Negative values that round to zero would otherwise print "-0".
        return s == "-0" ? "0" : s;
    }

    private static void Flush(List<string> items, ref double? pending)
    {
        if (pending is { } value)
        {
            items.Add(Number(value));
        }

        pending = null;
    }
}
