using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Decides whether the fast page-copy path may be used: the source page must be reproduced
/// exactly (same geometry, same resources, same rendering ops) so the only change is the
/// added diff overlay.
/// </summary>
internal sealed class PageIntegrity
{
    /// <summary>
    /// Operators an overlay suffix may use after its leading Q. Any other operator, including '['
    /// or '&lt;', makes the page fail the check.
    /// </summary>
    private static readonly HashSet<string> UserOps =
    [
        "q", "Q", "cm", "gs", "BT", "ET", "Tf", "Td", "Tj", "g", "G", "rg", "w", "re", "B", "m", "l", "c", "h", "f",
    ];

    /// <summary>
    /// Keyed by the object ids of the (source, output) pair. It caches results and also breaks
    /// cycles while descending.
    /// </summary>
    private readonly Dictionary<(int, int), bool> _objectEquality = [];

    /// <summary>
    /// Returns null when the output page reproduces the source, otherwise the name of the first
    /// check that failed. The order is attributes, streams, resources.
    /// </summary>
    public string? Check(QPdfPage output, QPdfPage source, double[]? shrink)
    {
        string? page = CheckPageAttributes(output, source);

        if (page != null)
        {
            return page;
        }

        string? streams = CheckContentStreams(output, source, shrink);

        if (streams != null)
        {
            return streams;
        }

        // Both sides read /Resources through inheritance, so a dictionary inherited from the page
        // tree compares like one set on the page.
        bool resources = ObjectsEqual(source.GetHandle().GetInheritedOrDefault<QPdfDict>("/Resources"), output.GetHandle().GetInheritedOrDefault<QPdfDict>("/Resources"));

        return resources ? null : "resources";
    }

    private static string? CheckPageAttributes(QPdfPage output, QPdfPage source)
    {
        if (!GetBox(output.MediaBox).SequenceEqual(GetBox(source.MediaBox)))
        {
            return "mediaBox";
        }

        if (!GetBox(output.CropBox).SequenceEqual(GetBox(source.CropBox)))
        {
            return "cropBox";
        }

        if (output.Rotate != source.Rotate)
        {
            return "rotate";
        }

        return null;
    }

    private static string? CheckContentStreams(QPdfPage output, QPdfPage source, double[]? shrink)
    {
        // Here "overlay" holds the source page's stream hashes. "sourceStreams" and "streams"
        // belong to the output page.
        var overlay = PageOverlay.Streams(source).Select(Sha256).ToList();
        var sourceStreams = PageOverlay.Streams(output);
        var streams = sourceStreams.Select(Sha256).ToList();

        // An untouched page with identical streams passes without any wrapper.
        if (shrink == null && streams.SequenceEqual(overlay))
        {
            return null;
        }

        // The output must be prefix, the source streams in their order, then suffix. For example,
        // 3 source streams need 5 output streams, with entries 1..3 matching.
        if (streams.Count != overlay.Count + 2 || !streams.Skip(1).Take(overlay.Count).SequenceEqual(overlay))
        {
            return "streams";
        }

        // The prefix may only save the graphics state, or save it and apply the shrink transform.
        var prefix = Lex(Decode(sourceStreams[0]));

        // With a shrink, the prefix must be exactly "q a b c d e f cm", which is 8 tokens.
        bool prefixMatches = shrink == null ? prefix.SequenceEqual(new[] { "q" }) : MatchesShrink(prefix, Shrink(output, shrink));

        if (!prefixMatches)
        {
            return "prefix";
        }

        var suffix = Lex(Decode(sourceStreams[^1]));

        // The suffix must first restore the state saved by the prefix. An empty suffix fails.
        if (suffix.Count == 0 || suffix[0] != "Q")
        {
            return "suffix";
        }

        // Everything after the restore must be overlay drawing: literal strings, our own
        // resource names, numbers and the allowed operators.
        foreach (string token in suffix.Skip(1))
        {
            // Lexed tokens are never empty, so token[0] is safe. A '(' token is a literal string
            // the overlay writes.
            if (token[0] != '(' && !token.StartsWith("/Bind", StringComparison.Ordinal) && !UserOps.Contains(token) && !double.TryParse(token, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))
            {
                return "overlay '" + token + "'";
            }
        }

        return null;
    }

    // The same user -> display mapping PageOverlay uses, so the prefix can be pinned to it.
    private static Affine Shrink(QPdfPage page, double[] shrink) => DisplaySpace.Of(page).InUserSpace(new Affine(shrink[0], shrink[1], shrink[2], shrink[3], shrink[4], shrink[5]));

    private static bool MatchesShrink(List<string> content, Affine a)
    {
        if (content.Count != 8 || content[0] != "q" || content[7] != "cm")
        {
            return false;
        }

        double[] expected = [a.A, a.B, a.C, a.D, a.E, a.F];

        for (int i = 0; i < 6; i++)
        {
            // Num writes 4 decimals, so a 1e-3 tolerance absorbs the rounding.
            if (!double.TryParse(content[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) || Math.Abs(value - expected[i]) > 1e-3)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Hashes the decoded data, so streams that differ only in generalized filters still match.
    /// </summary>
    private static string Sha256(QPdfStream stream) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream.GetData(QPdfStreamDecodeLevel.Generalized)));

    /// <summary>
    /// Latin1 maps every byte to one char, so no byte is lost or merged before lexing.
    /// </summary>
    private static string Decode(QPdfStream stream) => System.Text.Encoding.Latin1.GetString(stream.GetData(QPdfStreamDecodeLevel.Generalized));

    /// <summary>Splits content-stream text into its tokens: words, numbers, literal strings, and single brackets/braces.</summary>
    internal static List<string> Lex(string content)
    {
        var tokens = new List<string>();
        int i = 0;

        while (i < content.Length)
        {
            char c = content[i];

            if (char.IsWhiteSpace(c))
            {
                i++;
            }

            else if (c == '(')
            {
                // The first '(' raises depth to 1. Balanced inner parentheses stay inside the
                // token, and a backslash skips the next char so escaped parentheses do not count.
                int start = i, depth = 0;

                while (i < content.Length)
                {
                    if (content[i] == '\\')
                    {
                        i++;
                    }

                    else if (content[i] == '(')
                    {
                        depth++;
                    }

                    else if (content[i] == ')' && --depth == 0)
                    {
                        break;
                    }

                    i++;
                }

                // ++i steps past the closing ')'. Math.Min lets an unterminated string take the
                // rest of the content.
                tokens.Add(content[start..Math.Min(content.Length, ++i)]);
            }

            else if (c is '[' or ']' or '{' or '}' or '<')
            {
                // A '<' starts a hex string. Every delimiter is its own token: otherwise "<></Bind0 ...>"
                // would lex as a single operand and slip past the overlay scan as one opaque word.
                tokens.Add(c.ToString());
                i++;
            }

            else
            {
                int start = i;

                do
                {
                    i++;
                }
                while (i < content.Length && !char.IsWhiteSpace(content[i]) && content[i] is not ('(' or '/' or '<' or '[' or ']' or '{' or '}'));

                tokens.Add(content[start..i]);
            }
        }

        return tokens;
    }

    private bool ObjectsEqual(QPdfObject? a, QPdfObject? b)
    {
        // A value missing on both sides counts as equal. Missing on one side does not.
        if (a == null || b == null)
        {
            return a == null && b == null;
        }

        // An indirect reference stands for the same object everywhere it appears, so a pair that
        // is already known collapses to one comparison.
        if (!a.IsIndirect() || !b.IsIndirect())
        {
            return DeepEquals(a, b);
        }

        var key = (a.GetId().Id, b.GetId().Id);

        if (_objectEquality.TryGetValue(key, out bool known))
        {
            return known;
        }

        // Assume equal while descending: the graph is cyclic (/Parent, /P).
        _objectEquality[key] = true;

        // The real result replaces the provisional true.
        return _objectEquality[key] = DeepEquals(a, b);
    }

    private bool DeepEquals(QPdfObject a, QPdfObject b)
    {
        switch (a)
        {
            case QPdfStream xs:
                {
                    if (b is not QPdfStream ys)
                    {
                        return false;
                    }

                    bool isImage = xs.GetDict().GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Image";

                    // JPEG and JPEG 2000 data stay encoded, so the source's embedded metadata is
                    // cut before its bytes are compared with the output's.
                    byte[] data = xs.GetData(QPdfStreamDecodeLevel.Generalized);
                    // QPDF's generalized decoding leaves DCT and JPX data encoded. FilterName
                    // takes the last filter, which is the one still applied.
                    bool imageBytesDecoded = isImage && FilterName(xs) is "/DCTDecode" or "/JPXDecode";

                    if (imageBytesDecoded)
                    {
                        // Only the source data is cut. The output data is compared as stored.
                        data = EmbeddedMetadata.Cut(data, FilterName(xs) == "/DCTDecode").Item1;
                    }

                    // /Metadata is left out of the dictionary comparison for images.
                    return DictionaryEquals(
                        xs.GetDict(),
                        ys.GetDict(),
                        isImage ? ["/Length", "/Filter", "/DecodeParms", "/Metadata"] : ["/Length", "/Filter", "/DecodeParms"]) &&
                        data.AsSpan().SequenceEqual(ys.GetData(QPdfStreamDecodeLevel.Generalized));
                }

            case QPdfDict xd:
                {
                    if (b is not QPdfDict yd)
                    {
                        return false;
                    }

                    return DictionaryEquals(xd, yd);
                }

            case QPdfArray xa:
                {
                    if (b is not QPdfArray ya)
                    {
                        return false;
                    }

                    // Arrays must match element by element in order.
                    return xa.Length == ya.Length && Enumerable.Range(0, xa.Length).All(i => ObjectsEqual(xa[i], ya[i]));
                }

            default:
                {
                    // Scalars must have the same type and the same resolved text, so integer 1 and
                    // real 1.0 differ.
                    return a.GetType() == b.GetType() && a.UnparseResolved() == b.UnparseResolved();
                }
        }
    }

    private static string? FilterName(QPdfStream stream)
    {
        var filter = stream.GetDict().GetValueOrDefault<QPdfObject>("/Filter");

        switch (filter)
        {
            case QPdfName name:
                {
                    return name.Value;
                }

            // An empty filter array gives null.
            case QPdfArray { Length: > 0 } names:
                {
                    return (names[names.Length - 1] as QPdfName)?.Value;
                }

            default:
                {
                    return null;
                }
        }
    }

    // Entries the overlay may add: a /Bind key, or a direct dictionary holding only /Bind keys.
    private static bool Forbidden(string key, QPdfObject value) => key.StartsWith("/Bind", StringComparison.Ordinal) || value is QPdfDict vd && !vd.IsIndirect() && vd.GetKeys().All(k => k.StartsWith("/Bind", StringComparison.Ordinal));

    private bool DictionaryEquals(QPdfDict a, QPdfDict b, string[]? skip = null)
    {
        // Keys found only in the output must be overlay additions. Every source key must exist in
        // the output with an equal value.
        var keys = a.GetKeys().Where(k => skip == null || !skip.Contains(k)).ToHashSet();

        return b.GetKeys().Where(k => (skip == null || !skip.Contains(k)) && !keys.Contains(k)).All(k => Forbidden(k, b.GetKey(k)))
            && keys.All(k => b.HasKey(k) && ObjectsEqual(a.GetKey(k), b.GetKey(k)));
    }

    internal static double[] GetBox(QPdfRect rect) => [rect.Llx, rect.Lly, rect.Urx, rect.Ury];
}
