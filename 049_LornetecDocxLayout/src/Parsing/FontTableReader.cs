using System.Collections.ObjectModel;

using Lornetec.Docx.Layout.Model;

using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;
using Fonts = DocumentFormat.OpenXml.Wordprocessing.Fonts;

/// <summary>
/// Reads the <c>w:fonts</c> part's per-font metadata blocks: the declared
/// alternate names, the family class, pitch, PANOSE-1 classification, charset
/// and Unicode subset signature that rank fallback candidates, and
/// the <c>w:embed*</c> relationship ids for embedded fonts.
/// </summary>
internal static class FontTableReader
{
    // Alternate names: a font's w:altName may list several,
    // comma-separated; the first declaration of a base name wins.
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> ReadAltNames(Fonts? fonts)
    {
        if (fonts is null)
            return ReadOnlyDictionary<string, IReadOnlyList<string>>.Empty;

        // Lookups ignore case, so "Arial" and "ARIAL" count as one base name, and only the first
        // of them is kept.
        var altNames = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (DocumentFormat.OpenXml.Wordprocessing.Font font in fonts.Elements<DocumentFormat.OpenXml.Wordprocessing.Font>())
        {
            string? baseName = font.Name?.Value;
            string? declared = font.GetFirstChild<AltName>()?.Val?.Value;
            if (string.IsNullOrWhiteSpace(baseName) || string.IsNullOrWhiteSpace(declared))
                continue;
            // TrimEntries with RemoveEmptyEntries means "A, ,B" gives ["A","B"]; an altName made
            // only of commas and spaces is skipped and leaves the base name free for a later
            // entry.
            string[] aliases = declared.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (aliases.Length > 0 && !altNames.ContainsKey(baseName))
                altNames[baseName] = aliases;
        }
        return altNames.Count > 0 ? altNames : ReadOnlyDictionary<string, IReadOnlyList<string>>.Empty;
    }

    public static IReadOnlyDictionary<string, FontDescriptor> ReadDescriptors(Fonts? fonts)
    {
        if (fonts is null)
            return ReadOnlyDictionary<string, FontDescriptor>.Empty;

        var descriptors = new Dictionary<string, FontDescriptor>(StringComparer.OrdinalIgnoreCase);
        foreach (DocumentFormat.OpenXml.Wordprocessing.Font font in fonts.Elements<DocumentFormat.OpenXml.Wordprocessing.Font>())
        {
            string? name = font.Name?.Value;
            // A duplicate name is skipped, so the first w:font entry for a name decides its whole
            // descriptor.
            if (string.IsNullOrWhiteSpace(name) || descriptors.ContainsKey(name))
                continue;

            descriptors[name] = new FontDescriptor
            {
                Name = name,
                Family = ParseFamily(font.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.FontFamily>()?.Val?.InnerText),
                Pitch = ParsePitch(font.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.Pitch>()?.Val?.InnerText),
                Panose = ParsePanose(font.GetFirstChild<Panose1Number>()?.Val?.Value),
                NotTrueType = font.GetFirstChild<NotTrueType>() is not null,
                Charset = font.GetFirstChild<FontCharSet>()?.Val?.Value ?? string.Empty,
                // The first Unicode subset word of the FontSignature.
                UnicodeSubsetRange0 = ParseUnicodeSubsetRange0(font.GetFirstChild<FontSignature>()?.UnicodeSignature0?.Value),
            };
        }
        return descriptors.Count > 0 ? descriptors : ReadOnlyDictionary<string, FontDescriptor>.Empty;
    }

    // Embedded-font references: `w:embedRegular` / `w:embedBold` /
    // `w:embedItalic` / `w:embedBoldItalic` carrying the `r:id` the font part is embedded
    // at, the `w:fontKey` GUID that deobfuscates it, and the `w:subsetted` flag.
    public static IReadOnlyDictionary<string, IReadOnlyDictionary<FontFaceStyle, EmbeddedFontRef>> ReadEmbeddedFontRefs(Fonts? fonts)
    {
        if (fonts is null)
            return ReadOnlyDictionary<string, IReadOnlyDictionary<FontFaceStyle, EmbeddedFontRef>>.Empty;

        var embeds = new Dictionary<string, IReadOnlyDictionary<FontFaceStyle, EmbeddedFontRef>>(StringComparer.OrdinalIgnoreCase);
        foreach (DocumentFormat.OpenXml.Wordprocessing.Font font in fonts.Elements<DocumentFormat.OpenXml.Wordprocessing.Font>())
        {
            string? name = font.Name?.Value;
            // Only the first entry of a name is read, even when it has no embed slots and a later
            // duplicate does.
            if (string.IsNullOrWhiteSpace(name) || embeds.ContainsKey(name))
                continue;

            var slots = new Dictionary<FontFaceStyle, EmbeddedFontRef>();
            AddEmbedSlot(slots, FontFaceStyle.Regular, font.GetFirstChild<EmbedRegularFont>());
            AddEmbedSlot(slots, FontFaceStyle.Bold, font.GetFirstChild<EmbedBoldFont>());
            AddEmbedSlot(slots, FontFaceStyle.Italic, font.GetFirstChild<EmbedItalicFont>());
            AddEmbedSlot(slots, FontFaceStyle.BoldItalic, font.GetFirstChild<EmbedBoldItalicFont>());
            // A font with no usable relationship id gets no entry, so callers never see an empty
            // slot map.
            if (slots.Count > 0)
                embeds[name] = slots;
        }
        return embeds.Count > 0 ? embeds : ReadOnlyDictionary<string, IReadOnlyDictionary<FontFaceStyle, EmbeddedFontRef>>.Empty;
    }

    private static FontFamilyClass ParseFamily(string? value) => value switch
    {
        "decorative" => FontFamilyClass.Decorative,
        "modern" => FontFamilyClass.Modern,
        "roman" => FontFamilyClass.Roman,
        "script" => FontFamilyClass.Script,
        "swiss" => FontFamilyClass.Swiss,
        _ => FontFamilyClass.Auto,
    };

    private static FontPitch ParsePitch(string? value) => value switch
    {
        "fixed" => FontPitch.Fixed,
        "variable" => FontPitch.Variable,
        _ => FontPitch.Default,
    };

    // 20 hex digits; anything else (absent, truncated, non-hex) is "not
    // classified by its font" and simply withholds one ranking tiebreaker.
    private static IReadOnlyList<byte> ParsePanose(string? value)
    {
        // Twenty digits give ten bytes, so "020B0604020202020204" becomes 02 0B 06 04 02 02 02 02
        // 02 04.
        if (value is null || value.Length != 20)
            return [];

        var bytes = new byte[10];
        for (int i = 0; i < bytes.Length; i++)
        {
            if (!Uri.IsHexDigit(value[2 * i]) || !Uri.IsHexDigit(value[2 * i + 1]))
                return [];

            bytes[i] = (byte)((Uri.FromHex(value[2 * i]) << 4) | Uri.FromHex(value[2 * i + 1]));
        }
        return bytes;
    }

    // Exactly eight hex digits; anything else is "not declared" and the face has no
    // subset-range evidence.
    private static uint? ParseUnicodeSubsetRange0(string? value)
    {
        if (value is not { Length: 8 })
            return null;

        // One pass, not `uint.TryParse(…, HexNumber)`: that call allows
        // leading and trailing whitespace, which must not parse as a set of
        // subset bits.
        uint bits = 0;
        foreach (char character in value)
        {
            if (!Uri.IsHexDigit(character))
                return null;
            // Digits are taken most significant first, so "00000001" gives 1 and "80000000" gives
            // 0x80000000.
            bits = (bits << 4) | (uint)Uri.FromHex(character);
        }
        return bits;
    }

    internal static void AddEmbedSlot(Dictionary<FontFaceStyle, EmbeddedFontRef> slots, FontFaceStyle style, FontRelationshipType? embed)
    {
        string? relationshipId = embed?.Id?.Value;
        if (string.IsNullOrWhiteSpace(relationshipId))
            return;

        // An absent or unparsable `w:subsetted` reads as not subsetted.
        slots[style] = new EmbeddedFontRef(
            RelationshipId: relationshipId,
            FontKey: embed!.FontKey?.Value ?? string.Empty,
            Subsetted: OoxmlToken.OnOff(embed.Subsetted) == true);
    }
}

/// <summary>One <c>w:embed*</c> slot: the package relationship that reaches the
/// font part, plus the obfuscation key and subsetting hint.</summary>
internal readonly record struct EmbeddedFontRef(string RelationshipId, string FontKey, bool Subsetted);
