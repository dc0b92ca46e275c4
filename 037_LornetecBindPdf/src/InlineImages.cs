using System.Text;
using UglyToad.PdfPig.Filters;
using UglyToad.PdfPig.Tokens;
using UglyToad.PdfPig.Writer;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// PDF content-stream text for inline images: abbreviations expanded,
/// names absolutized, the sample carried as hex-encoded Flate or DCT bytes.
/// </summary>
internal static class InlineImages
{
    // Abbreviated key names used inside inline images.
    private static readonly Dictionary<string, string> Keys =
        new Dictionary<string, string>
        {
            ["BPC"] = "BitsPerComponent", ["CS"] = "ColorSpace",
            ["D"] = "Decode", ["DP"] = "DecodeParms", ["F"] = "Filter",
            ["H"] = "Height", ["IM"] = "ImageMask", ["I"] = "Interpolate",
            ["L"] = "Length", ["W"] = "Width"
        };
    // Abbreviated colour-space and filter names.
    private static readonly Dictionary<string, string> Spaces =
        new Dictionary<string, string>
        {
            ["G"] = "DeviceGray", ["RGB"] = "DeviceRGB", ["CMYK"] = "DeviceCMYK",
            ["I"] = "Indexed", ["AHx"] = "ASCIIHexDecode",
            ["A85"] = "ASCII85Decode", ["LZW"] = "LZWDecode",
            ["Fl"] = "FlateDecode", ["RL"] = "RunLengthDecode",
            ["CCF"] = "CCITTFaxDecode", ["DCT"] = "DCTDecode"
        };
    // Keys stripped from the source dict.
    private static readonly HashSet<string> Stripped =
        new HashSet<string> { "F", "Filter", "DP", "DecodeParms", "L", "Length" };

    /// <summary>
    /// A copy of the image dict with abbreviated keys and names expanded
    /// into their full names.
    /// </summary>
    public static DictionaryToken Expanded(DictionaryToken dict) =>
        (DictionaryToken)Absolute(dict)!;

    /// <summary>A colour-space or filter name with its abbreviation expanded.</summary>
    public static string FullName(string name) => Spaces.GetValueOrDefault(name, name);

    /// <summary>
    /// <see cref="Expanded(DictionaryToken)"/> with ColorSpace resolved:
    /// PdfPig reports names, PDF requires what they name.
    /// </summary>
    public static DictionaryToken Expanded(
        DictionaryToken dict, IToken? namedColorSpace)
    {
        var wire = Expanded(dict);
        if (namedColorSpace is null)
            return wire;
        // Data keys are strings, so the copy is rebuilt with NameToken keys before ColorSpace is
        // replaced; the caller's dict is left unchanged.
        var data = wire.Data.ToDictionary(kv => NameToken.Create(kv.Key), kv => kv.Value);
        data[NameToken.ColorSpace] = namedColorSpace;
        return new DictionaryToken(data);
    }

    /// <summary>
    /// An inline image from a dict expanded by <see cref="Expanded(DictionaryToken)"/>
    /// and decoded samples, written as hex-encoded Flate data.
    /// </summary>
    public static string Rewrite(DictionaryToken dict, ImageSamples samples)
    {
        // Hex doubles the Flate output, so 3 compressed bytes become 6 uppercase digits, closed by
        // the '>' written below.
        var flate = Convert.ToHexString(
            PdfFilters.Encode(samples.Data, new[] { "/FlateDecode" }));
        // Filters decode left to right, so AHx must precede Fl; Params has already dropped the
        // source's own filter, parameters and length.
        return $"BI {Params(dict)}/F [/AHx /Fl] ID\n{flate}>\nEI";
    }

    /// <summary>
    /// An inline image from an expanded dict and JPEG bytes verbatim, hex-encoded:
    /// the source's Filter and DecodeParms replaced, keeping the parameters
    /// of its last filter for DCTDecode.
    /// </summary>
    public static string Reencoded(DictionaryToken dict, byte[] jpeg)
    {
        var filter = dict.Data.GetValueOrDefault("F") ??
            dict.Data.GetValueOrDefault("Filter");
        var parms = dict.Data.GetValueOrDefault("DP") ??
            dict.Data.GetValueOrDefault("DecodeParms");
        // Parameters are kept only for a lone filter with one dict, or for a filter array with an
        // equally long list; any other shape drops them.
        var transform = (filter, parms) switch
        {
            (NameToken, DictionaryToken single) => single,
            (ArrayToken names, ArrayToken list)
                when list.Data.Count > 0 && list.Data.Count == names.Data.Count =>
                list.Data[^1] as DictionaryToken,
            _ => null
        };
        // The null pairs with AHx, so the kept dict lines up with DCT in the filter array.
        var pass = transform is null ? "" : $"/DP [null {Literal(transform)}] ";
        return $"BI {Params(dict)}/F [/AHx /DCT] {pass}ID\n" +
            $"{Convert.ToHexString(jpeg)}>\nEI";
    }

    /// <summary>
    /// Every key and value is followed by a space, so the text after Params can start directly with
    /// /F.
    /// </summary>
    private static string Params(DictionaryToken a) =>
        string.Concat(a.Data.Where(e => !Stripped.Contains(e.Key))
            .Select(e => Literal(NameToken.Create(e.Key)) + " " +
                Literal(e.Value) + " "));

    private static string Literal(IToken a)
    {
        using var ms = new MemoryStream();
        new TokenWriter().WriteToken(a, ms);
        // Latin-1 maps each byte to exactly one char, so bytes above 127 from the token writer
        // come through unchanged.
        return Encoding.Latin1.GetString(ms.ToArray());
    }

    /// <summary>
    /// A 1x1 inline image in abbreviations and hex: an image mask, or a
    /// single RGB pixel of the given colour.
    /// </summary>
    public static string Solid(bool mask, (double R, double G, double B) rgb) =>
        mask
            ? "BI /W 1 /H 1 /IM true /F /AHx ID\n80>\nEI"
            : $"BI /W 1 /H 1 /CS /RGB /BPC 8 /F /AHx ID\n" +
                $"{(int)Math.Round(rgb.R * 255):X2}" +
                    $"{(int)Math.Round(rgb.G * 255):X2}{(int)Math.Round(rgb.B * 255):X2}>\nEI";

    /// <summary>
    /// Values are expanded through Spaces and keys through Keys, because "I" means Indexed as a
    /// value but Interpolate as a key. A dict holding both an abbreviation and its full key throws
    /// on the duplicate.
    /// </summary>
    private static IToken Absolute(IToken a) => a switch
    {
        NameToken n when Spaces.TryGetValue(n.Data, out var full) =>
            NameToken.Create(full),
        ArrayToken arr =>
            new ArrayToken(arr.Data.Select(Absolute).ToList()),
        DictionaryToken dict =>
            new DictionaryToken(dict.Data.ToDictionary(
                kv => NameToken.Create(Keys.GetValueOrDefault(kv.Key, kv.Key)),
                kv => Absolute(kv.Value))),
        _ => a
    };
}
