/*
 * Reads raw pixel samples out of PDF image dictionaries and streams, and maps an RGB colour to the
 * sample values an image would store for it. Decode checks the dimensions, runs the stream's
 * filter chain through Filters, then either hands JPX output to JpxSamples or works out components
 * and bit depth itself and trims the data to whole rows. FillValues converts a colour to the
 * image's component model, picking the nearest palette entry for Indexed spaces, and scales each
 * component into the sample range through the Decode array. The class holds no state beyond its
 * static key lists.
 */
using System.Collections.Immutable;
using UglyToad.PdfPig.Filters;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// <summary>Raw sample access for embedded image streams (ISO 32000-1, 8.9).</summary>
internal static class ImageCodec
{
    /// <summary>
    /// Each key list pairs the full key with its abbreviated inline-image form, and Get tries them
    /// in that order, so the full name wins when both are present.
    /// </summary>
    public static readonly string[] WidthKeys = ["Width", "W"];
    public static readonly string[] HeightKeys = ["Height", "H"];
    public static readonly string[] BpcKeys = ["BitsPerComponent", "BPC"];
    public static readonly string[] ColorSpaceKeys = ["ColorSpace", "CS"];
    public static readonly string[] DecodeKeys = ["Decode", "D"];
    public static readonly string[] ImageMaskKeys = ["ImageMask", "IM"];
    public static readonly string[] FilterKeys = ["Filter", "F"];

    /// <summary>
    /// Returns the value of the first key, in list order, that the dictionary holds, or null when
    /// it holds none of them.
    /// </summary>
    public static IToken? Get(DictionaryToken dict, string[] keys)
    {
        foreach (var k in keys)
            if (dict.Data.TryGetValue(k, out var v))
                return v;
        return null;
    }

    /// <summary>
    /// Yields null both when the key is absent and when it holds something other than a number.
    /// </summary>
    public static int? Int(DictionaryToken dict, string[] keys) =>
        Get(dict, keys) is NumericToken n ? n.Int : null;

    /// <summary>
    /// Only a literal boolean true counts; an absent key or any other token gives false.
    /// </summary>
    public static bool IsImageMask(DictionaryToken dict) =>
        Get(dict, ImageMaskKeys) is BooleanToken { Data: true };

    /// <summary>
    /// A single name becomes a one-entry list, an array keeps only its name entries in their order,
    /// and anything else gives an empty list.
    /// </summary>
    public static IReadOnlyList<string> FilterNames(DictionaryToken dict) =>
        Get(dict, FilterKeys) switch
        {
            NameToken n => [n.Data],
            ArrayToken a => a.Data.OfType<NameToken>().Select(n => n.Data).ToList(),
            _ => [],
        };

    /// <summary>
    /// The filter-decoded samples of an image stream, rows byte aligned as PDF stores them.
    /// </summary>
    public static ImageSamples? Decode(DictionaryToken dict, byte[] encoded)
    {
        // A missing, non-numeric, zero or negative width or height rejects the image before any
        // filter runs.
        if (Int(dict, WidthKeys) is not { } width || Int(dict, HeightKeys) is not { } height ||
            width <= 0 || height <= 0)
            return null;

        var data = Filters(dict, encoded);
        if (data == null)
            return null;

        // JPX codestreams carry their own component count and bit depth (ISO 32000-1,
        // 7.4.9); the filter has already decoded them.
        if (FilterNames(dict).Contains("JPXDecode"))
            return JpxSamples(dict, data);

        // An image mask is always one component at one bit, whatever ColorSpace and
        // BitsPerComponent say.
        var mask = IsImageMask(dict);
        var comps = mask ? 1 : Components(Get(dict, ColorSpaceKeys));
        // BitsPerComponent defaults to 8 when absent; any depth outside 1, 2, 4, 8 or 16 is
        // rejected below.
        var bpc = mask ? 1 : Int(dict, BpcKeys) ?? 8;
        if (comps is null || bpc is not (1 or 2 or 4 or 8 or 16))
            return null;

        // This first instance serves only to supply RowBytes for the length check.
        var s = new ImageSamples(width, height, bpc, comps.Value, data);
        // Short data is rejected, and extra trailing bytes are cut off so the result holds exactly
        // height rows.
        if (data.Length < s.RowBytes * height)
            return null;
        return new ImageSamples(width, height, bpc, comps.Value, data[..(s.RowBytes * height)]);
    }

    /// <summary>
    /// A decoded /JPXDecode sample stream (ISO 32000-1, 7.4.9) at 8 bits per component.
    /// </summary>
    public static ImageSamples? JpxSamples(DictionaryToken dict, byte[] data)
    {
        // The data must split evenly into pixels; for example a 4 by 2 image with 24 bytes passes
        // at 3 bytes per pixel.
        if (Int(dict, WidthKeys) is not { } width || Int(dict, HeightKeys) is not { } height ||
            width <= 0 || height <= 0 || data.Length % (width * height) != 0)
            return null;

        int? comps;
        if (IsImageMask(dict))
            comps = 1;
        else
        {
            comps = Components(Get(dict, ColorSpaceKeys));
            // With no recognised colour space the per-pixel byte count is used only when it is 1
            // or 3, so the 24-byte example above becomes three components.
            if (comps == null && data.Length / (width * height) is var c && (c == 1 || c == 3))
                comps = c;
        }
        // The length must equal width times height times components exactly, which fixes the
        // output at one byte per component.
        if (comps is not { } n || data.Length != width * height * n)
            return null;
        return new ImageSamples(width, height, 8, n, data);
    }

    /// <summary>
    /// Components per pixel named by a color space. For a DeviceN colourant list (ISO 32000-1,
    /// 8.6.6.5) this is the number of colourants, per-pixel tints rather than one.
    /// </summary>
    public static int? Components(IToken? cs) => cs switch
    {
        NameToken { Data: "DeviceGray" or "Separation" or "G" or "CalGray" } => 1,
        NameToken { Data: "DeviceRGB" or "RGB" or "CalRGB" or "Lab" } => 3,
        NameToken { Data: "DeviceCMYK" or "CMYK" } => 4,
        ArrayToken { Data.Count: > 0 } a when a.Data[0] is NameToken n => n.Data switch
        {
            "Indexed" or "I" => 1,
            "ICCBased" => a.Data.Count > 1 && a.Data[1] is StreamToken s
                ? Int(s.StreamDictionary, ["N"])
                : null,
            "CalRGB" or "Lab" => 3,
            "Separation" => 1,
            "DeviceN" => a.Data.Count > 1 && a.Data[1] is ArrayToken names ? names.Data.Count : null,
            _ => Components(n),
        },
        _ => null,
    };

    /// <summary>
    /// A colour resolved to the sample values of the image's colour space, mapped through
    /// its Decode array.
    /// </summary>
    public static int[] FillValues(DictionaryToken dict, ImageSamples s, (double R, double G, double B) rgb)
    {
        double[] comps;

        var cs = Get(dict, ColorSpaceKeys);
        // The Indexed case is recognised by the array's first name, in full or abbreviated form.
        var indexed = cs is ArrayToken { Data.Count: >= 1 } ia && ia.Data[0] is NameToken { Data: "Indexed" or "I" };
        if (indexed)
            comps = [IndexedFillComponent((ArrayToken)cs!, rgb)];
        else
        {
            // sum is the black level, one minus the largest channel; for example rgb (0.2, 0.4,
            // 0.6) gives K 0.4, C 0.667, M 0.333, Y 0, and pure black takes the fixed branch so
            // nothing is divided by zero.
            var sum = 1 - Math.Max(rgb.R, Math.Max(rgb.G, rgb.B));
            comps = s.Comps switch
            {
                1 => [0.299 * rgb.R + 0.587 * rgb.G + 0.114 * rgb.B],
                3 => [rgb.R, rgb.G, rgb.B],
                4 => sum >= 1
                    ? [0, 0, 0, 1]
                    : [(1 - rgb.R - sum) / (1 - sum), (1 - rgb.G - sum) / (1 - sum), (1 - rgb.B - sum) / (1 - sum), sum],
                _ => new double[s.Comps],
            };

            // A single-component Separation image takes a zero tint.
            if (s.Comps == 1 && (cs is NameToken { Data: "Separation" } ||
                cs is ArrayToken { Data: [NameToken { Data: "Separation" }, ..] }))
                comps = new double[1];
        }

        // The largest sample value at this depth, such as 255 at 8 bits or 1 at 1 bit.
        var maxv = (1 << s.Bpc) - 1;
        var decode = Get(dict, DecodeKeys) is ArrayToken da
            ? da.Data.OfType<NumericToken>().Select(x => x.Double).ToArray()
            : null;
        return comps.Select((v, c) =>
        {
            double dmin, dmax;
            // Without a Decode array, or without a pair for this component, a default range is
            // used.
            if (decode == null || decode.Length <= 0 || decode.Length < 2 * (c + 1))
            {
                // Indexed values are already palette indices, so the range 0 to maxv passes them
                // through unchanged; other components are fractions from 0 to 1.
                if (indexed)
                {
                    dmin = 0;
                    dmax = maxv;
                }
                else
                {
                    dmin = 0;
                    dmax = 1;
                }
            }
            else
            {
                dmin = decode[2 * c];
                dmax = decode[2 * c + 1];
            }
            // Maps v linearly from dmin..dmax onto 0..maxv, then rounds and clamps; for example
            // gray 0.25 at 8 bits with Decode [1 0] gives (0.25 - 1) / (0 - 1) * 255 = 191.25, or
            // 191, while a zero-width range gives 0.
            return dmax == dmin ? 0 : (int)Math.Clamp(Math.Round((v - dmin) / (dmax - dmin) * maxv), 0, maxv);
        }).ToArray();
    }

    /// <summary>
    /// The sample under which an ImageMask paints nothing (ISO 32000-1, 8.9.6.2): one,
    /// unless Decode inverts the mask.
    /// </summary>
    public static int UnpaintedMaskValue(DictionaryToken dict) =>
        Get(dict, DecodeKeys) is ArrayToken { Data: [NumericToken d0, ..] } && d0.Double > 0.5 ? 0 : 1;

    /// <summary>
    /// The index of the colour table entry nearest the given colour by squared RGB distance
    /// (ISO 32000-1, 8.6.6.3); gray, RGB and CMYK base entries are read at 8 bits per component.
    /// </summary>
    private static double IndexedFillComponent(ArrayToken cs, (double R, double G, double B) rgb)
    {
        // The array is read as Indexed, base, hival, lookup; when hival is missing or not numeric,
        // index 0 is returned.
        if (cs.Data.Count < 4 || cs.Data[2] is not NumericToken lu)
            return 0;
        var c = Components(cs.Data[1]) ?? 0;
        // The lookup table may be a hex string, a literal string, or a stream run through its own
        // filters.
        var data = cs.Data[3] switch
        {
            HexToken h => h.Bytes.ToArray(),
            StringToken s => s.GetBytes(),
            StreamToken st => DecodeStream(st),
            _ => null,
        };
        // A missing table or a base of other than 1, 3 or 4 components also falls back to index 0.
        if (data == null || c is not (1 or 3 or 4))
            return 0;
        int pick = 0;
        double least = double.MaxValue;
        // Scans entries 0 through hival inclusive, stopping early once the table has no full entry
        // left.
        for (int i = 0; i <= lu.Int && (i + 1) * c <= data.Length; i++)
        {
            var e = data.AsSpan(i * c, c);
            // CMYK entries are turned into RGB per channel as (1 - C) times (1 - K).
            var (r, g, b) = c switch
            {
                1 => (e[0] / 255.0, e[0] / 255.0, e[0] / 255.0),
                3 => (e[0] / 255.0, e[1] / 255.0, e[2] / 255.0),
                _ => ((1 - e[0] / 255.0) * (1 - e[3] / 255.0), (1 - e[1] / 255.0) * (1 - e[3] / 255.0), (1 - e[2] / 255.0) * (1 - e[3] / 255.0)),
            };
            var d = (r - rgb.R) * (r - rgb.R) + (g - rgb.G) * (g - rgb.G) + (b - rgb.B) * (b - rgb.B);
            // Strict less-than keeps the lowest index among entries at equal distance.
            if (d < least)
                (pick, least) = (i, d);
        }
        return pick;
    }

    /// <summary>
    /// Decodes a stream's data through the filters named in its own dictionary.
    /// </summary>
    public static byte[]? DecodeStream(StreamToken stream) =>
        Filters(stream.StreamDictionary, stream.Data.ToArray());

    private static byte[]? Filters(DictionaryToken dict, byte[] data)
    {
        try
        {
            var d = (Memory<byte>)data;
            var filters = BindFilterProvider.Instance.GetFilters(dict);
            for (int i = 0; i < filters.Count; i++)
                d = filters[i].Decode(d, dict, BindFilterProvider.Instance, i).ToArray();
            return d.ToArray();
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            return null;
        }
    }
}
