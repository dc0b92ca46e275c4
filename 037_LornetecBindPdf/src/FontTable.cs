/*
 * Assigns each distinct font seen on a letter a small numeric id, keyed by font name and font
 * dictionary reference, and records for that id whether the font has an embedded program or is
 * Type3, and whether its glyphs lack a Unicode mapping. IdOf is the only place entries are added,
 * and it appends to infos and missingToUni together so one id indexes both lists. The two checks
 * read the font dictionary through Resolve and turn parse errors into a fixed answer instead of
 * throwing.
 */
using Lornetec.Bind.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// Interns PDF fonts by (name, dictionary reference) so repeated letters share an id.
internal sealed class FontTable
{
    private PdfDocument doc;
    private readonly Dictionary<(string, IndirectReference?), ushort> byKey = new();
    private readonly List<FontInfo> infos = new();
    private readonly List<bool> missingToUni = new();

    public FontTable(PdfDocument doc) => this.doc = doc;

    public IReadOnlyList<FontInfo> Infos => infos;

    public ushort IdOf(Letter letter)
    {
        // The name falls back to the details name, then to an empty string; a letter with no
        // dictionary reference gets false for both flags below.
        var key = (letter.FontName ?? letter.FontDetails?.Name ?? "", letter.FontDetails?.FontDictionaryReference);
        if (byKey.TryGetValue(key, out var id)) return id;

        // Ids are assigned in insertion order, clamped to ushort.MaxValue.
        id = (ushort)Math.Min(infos.Count, ushort.MaxValue);
        byKey[key] = id;
        infos.Add(new FontInfo(id, key.Item1,
            key.Item2 is { } r && HasEmbeddedCff(r)));
        missingToUni.Add(key.Item2 is { } r2 && LacksToUnicode(r2));
        return id;
    }

    /// True for fonts with no /ToUnicode whose glyphs can't be decoded: Type0 fonts
    /// without a Uni* CMap, /Differences names outside AGL, or subset fonts with
    /// no /Encoding.
    public bool MissingMapping(ushort id)
        => id < missingToUni.Count && missingToUni[id];

    private bool LacksToUnicode(IndirectReference dict)
    {
        try
        {
            if (Resolve(doc.Structure.GetObject(dict).Data) is not DictionaryToken font) return false;
            if (font.Data.ContainsKey("ToUnicode")) return false;
            var encoding = Resolve(font.Data.GetValueOrDefault("Encoding"));
            // Type0 with no /ToUnicode: decodable only through a Uni* CMap.
            if (Resolve(font.Data.GetValueOrDefault("Subtype")) is NameToken { Data: "Type0" })
                return encoding is not NameToken en || !en.Data.StartsWith("Uni", StringComparison.Ordinal);
            if (encoding is DictionaryToken enc
                && Resolve(enc.Data.GetValueOrDefault("Differences")) is ArrayToken diffs
                && diffs.Data.Select(Resolve).OfType<NameToken>().Any(n => !GlyphNames.InAgl(n.Data)))
                return true;
            // A subset font such as ABCDEF+Name with no /Encoding at all also counts as lacking a
            // mapping.
            return encoding is null
                && Resolve(font.Data.GetValueOrDefault("BaseFont")) is NameToken b
                && b.Data is var bf && GlyphNames.IsSubset(bf);
        }
        catch (Exception e) when (e is InvalidOperationException or ArgumentException
            or KeyNotFoundException or PdfDocumentFormatException)
        {
            // An unreadable font dictionary is reported as lacking a mapping.
            return true;
        }
    }

    private bool HasEmbeddedCff(IndirectReference dict)
    {
        try
        {
            if (Resolve(doc.Structure.GetObject(dict).Data) is not DictionaryToken font) return false;
            if (font.Data.TryGetValue("Subtype", out var st) && Resolve(st) is NameToken { Data: "Type3" })
                return true;
            // Type0 -> descendant
            if (Resolve(font.Data.GetValueOrDefault("DescendantFonts")) is ArrayToken desc
                && desc.Length > 0 && Resolve(desc[0]) is DictionaryToken d) font = d;
            if (Resolve(font.Data.GetValueOrDefault("FontDescriptor")) is not DictionaryToken fd)
                return false;
            return fd.Data.ContainsKey("FontFile") || fd.Data.ContainsKey("FontFile2") || fd.Data.ContainsKey("FontFile3");
        }
        catch (Exception e)
            when (e is InvalidOperationException or ArgumentException
                or KeyNotFoundException or PdfDocumentFormatException)
        {
            // Unreadable dictionaries count as not embedded.
            return false;
        }
    }

    /// <summary>
    /// Follows one level of indirection only, so a reference that resolves to another reference is
    /// returned as is.
    /// </summary>
    private IToken? Resolve(IToken? t)
    {
        if (t is IndirectReferenceToken r) return doc.Structure.GetObject(r.Data).Data;
        return t;
    }
}
