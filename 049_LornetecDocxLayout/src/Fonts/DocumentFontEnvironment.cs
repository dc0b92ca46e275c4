using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// A font environment that resolves a document's fonts through the installed faces, the
/// document's embedded faces, known substitutes, the document's declared alternate names and
/// its fontTable descriptors, before falling back to the inner environment.
/// </summary>
internal sealed class DocumentFontEnvironment : IFontEnvironment
{
    private IFontEnvironment _inner;
    private IReadOnlyDictionary<string, IReadOnlyList<string>> _altNames;
    private readonly IReadOnlyDictionary<string, EmbeddedFontFaces> _embeddedFonts;
    private readonly IReadOnlyDictionary<string, FontDescriptor> _descriptors;
    private readonly ConcurrentDictionary<(string Family, bool Bold, bool Italic), ResolvedFont> _cache = new();

    public DocumentFontEnvironment(
        IFontEnvironment inner,
        IReadOnlyDictionary<string, IReadOnlyList<string>> altNames,
        IReadOnlyDictionary<string, EmbeddedFontFaces>? embeddedFonts = null,
        IReadOnlyDictionary<string, FontDescriptor>? descriptors = null)
    {
        _inner = inner;
        _altNames = altNames;
        _embeddedFonts = embeddedFonts ?? ReadOnlyDictionary<string, EmbeddedFontFaces>.Empty;
        _descriptors = descriptors ?? ReadOnlyDictionary<string, FontDescriptor>.Empty;
    }

    IFontMetricsProvider IFontEnvironment.Metrics => _inner.Metrics;

    ITextShaper IFontEnvironment.Shaper => _inner.Shaper;

    public ResolvedFont Resolve(string family, bool bold, bool italic)
    {
        // Blank names bypass the cache and all document lookups and go straight to the inner
        // environment.
        if (string.IsNullOrWhiteSpace(family))
        {
            return _inner.Resolve(family!, bold, italic);
        }

        // Only the named chain's result or the inner fallback is cached per family, bold and
        // italic, so later changes to alias data are not reflected for keys already resolved.
        return _cache.GetOrAdd((family, bold, italic), key => ResolveNamed(key.Family, key.Bold, key.Italic)
            ?? _inner.Resolve(key.Family, key.Bold, key.Italic));
    }

    /// <summary>
    /// The document-aware counterpart to <see cref="Resolve"/> for single characters: when the
    /// resolved face lacks the character, the inner environment picks a face that has it.
    /// </summary>
    public ResolvedFont ResolveForCharacter(string family, bool bold, bool italic, int codepoint)
    {
        ResolvedFont resolved = Resolve(family, bold, italic);
        if (codepoint <= 0 || FontCoverage.Covers(resolved.Typeface, codepoint))
        {
            return resolved;
        }

        // The inner environment receives the original family name, not the face found through
        // aliases, so its coverage fallback ranks its own faces.
        return _inner.ResolveForCharacter(family, bold, italic, codepoint);
    }

    ResolvedFont? IFontEnvironment.ResolveInstalled(string family, bool bold, bool italic)
    {
        // Returns null when no document source applies, so callers can tell a real match from the
        // inner default.
        return ResolveNamed(family, bold, italic);
    }

    private ResolvedFont? ResolveNamed(string family, bool bold, bool italic)
    {
        // An installed font always wins; document aliases only apply when it is missing.
        if (_inner.ResolveInstalled(family, bold, italic) is { } installed)
        {
            return installed;
        }

        // Embedded faces rank below installed ones but above every substitute or alternate name.
        if (ResolveEmbedded(family, bold, italic) is { } embedded)
        {
            return embedded;
        }

        foreach (string alias in FontResolver.SubstitutesFor(family))
        {
            if (_inner.ResolveInstalled(alias, bold, italic) is { } direct)
            {
                // Substitutes keep the requested family name and carry over the inner face's
                // synthetic-bold flag.
                return new ResolvedFont(direct.Typeface, family, bold, italic) { SynthesizeBold = direct.SynthesizeBold };
            }
        }

        if (_altNames.TryGetValue(family, out IReadOnlyList<string>? alternates))
        {
            foreach (string alternate in alternates)
            {
                if (_inner.ResolveInstalled(alternate, bold, italic) is { } viaAlt)
                {
                    return new ResolvedFont(viaAlt.Typeface, family, bold, italic)
                    {
                        SynthesizeBold = viaAlt.SynthesizeBold,
                    };
                }
            }
        }

        // The historic-script check runs before the generic descriptor fallback, so a descriptor
        // with that subset bit never reaches Calibri or Cambria.
        return ResolveHistoricScriptFamily(family, bold, italic) ?? ResolveDeclaredGenericFont(family, bold, italic);
    }

    /// <summary>
    /// A family whose fontTable descriptor sets bit 8 of its first Unicode subset range
    /// goes to Segoe UI Historic, then Segoe UI.
    /// </summary>
    private ResolvedFont? ResolveHistoricScriptFamily(string family, bool bold, bool italic)
    {
        if (_descriptors.TryGetValue(family, out var descriptor)
            && descriptor.UnicodeSubsetRange0 is uint range0
            && (range0 & 0x100u) != 0)
        {
            return ResolveNamedAlternate(family, bold, italic, "Segoe UI Historic", "Segoe UI");
        }

        return null;
    }

    /// <summary>
    /// A family that resolves through neither an installed face nor an authored alternate
    /// gets the substitute its fontTable descriptor implies: the codepage substitute for its
    /// charset when there is one, otherwise Cambria for a <c>roman</c> family and Calibri
    /// for everything else.
    /// </summary>
    private ResolvedFont? ResolveDeclaredGenericFont(string family, bool bold, bool italic)
    {
        // Families without a descriptor get null here, leaving the inner environment's default to
        // Resolve.
        if (_descriptors.Count == 0 || !_descriptors.TryGetValue(family, out var descriptor))
        {
            return null;
        }

        string[]? codepage = CodepageSubstituteFor(descriptor);
        if (codepage is not null
            && ResolveNamedAlternate(family, bold, italic, codepage) is { } codepageResult)
        {
            return codepageResult;
        }

        // Any class other than Roman, including an unset one, takes the sans chain.
        if (descriptor.Family != FontFamilyClass.Roman)
        {
            return ResolveNamedAlternate(family, bold, italic, "Calibri", "Segoe UI");
        }

        return ResolveNamedAlternate(family, bold, italic, "Cambria", "Times New Roman");
    }

    /// <summary>
    /// A descriptor <c>charset</c> naming a non-Latin codepage goes to that codepage's
    /// substitutes — Yu Mincho/Yu Gothic under charset 128 (shift-JIS), Malgun Gothic/Gulim
    /// under 129 (Hangul), SimSun under 134 (GBK), PMingLiU under 136 (Big5). A <c>roman</c>
    /// family puts the serif faces first.
    /// </summary>
    private static string[]? CodepageSubstituteFor(FontDescriptor descriptor)
    {
        // Charset is parsed as hex, so "80" becomes 128; an unparseable or out-of-byte-range value
        // gives no codepage substitute.
        if (!byte.TryParse(descriptor.Charset, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte codepage))
        {
            return null;
        }

        bool serif = descriptor.Family == FontFamilyClass.Roman;

        return codepage switch
        {
            129 => serif
                ? ["Batang", "Gulim", "Malgun Gothic"]
                : ["Malgun Gothic", "Gulim", "Dotum", "Batang"],
            128 => serif
                ? ["Yu Mincho", "Yu Gothic", "MS Mincho", "MS Gothic"]
                : ["Yu Gothic", "MS Gothic", "Meiryo", "MS Mincho"],
            134 => serif
                ? ["SimSun", "NSimSun", "Microsoft YaHei"]
                : ["Microsoft YaHei", "SimSun", "NSimSun"],
            136 => serif
                ? ["PMingLiU", "MingLiU", "Microsoft JhengHei"]
                : ["Microsoft JhengHei", "PMingLiU", "MingLiU"],
            _ => null,
        };
    }

    /// <summary>
    /// Candidates are tried in order and the first installed one wins; its face is renamed to the
    /// requested family.
    /// </summary>
    private ResolvedFont? ResolveNamedAlternate(string family, bool bold, bool italic, params string[] candidates)
    {
        foreach (string candidate in candidates)
        {
            if (_inner.ResolveInstalled(candidate, bold, italic) is { } resolved)
            {
                return new ResolvedFont(resolved.Typeface, family, bold, italic)
                {
                    SynthesizeBold = resolved.SynthesizeBold,
                };
            }
        }

        return null;
    }

    /// <summary>
    /// A document-embedded face bearing the requested name, used when no installed face
    /// of that name is available.
    /// </summary>
    private ResolvedFont? ResolveEmbedded(string family, bool bold, bool italic)
    {
        if (_embeddedFonts.Count == 0 || !_embeddedFonts.TryGetValue(family, out var faces))
        {
            return null;
        }

        // Maps the two flags onto the four embedded face slots.
        FontFaceStyle style = bold
            ? italic ? FontFaceStyle.BoldItalic : FontFaceStyle.Bold
            : italic ? FontFaceStyle.Italic : FontFaceStyle.Regular;

        // What faces.Resolve returns for a missing style decides whether a nearby style is used;
        // null here stops the embedded path.
        if (faces.Resolve(style) is not { } face)
        {
            return null;
        }

        SKTypeface? typeface = EmbeddedFontStore.Load(face.Item1);
        if (typeface is null)
        {
            return null;
        }

        // Bold synthesis is decided from the loaded face, so a regular face standing in for a bold
        // request can be emboldened.
        bool synthesize = SimulatedBoldGuard.NeedsSyntheticBold(typeface, bold);
        return new ResolvedFont(typeface, family, bold, italic) { SynthesizeBold = synthesize };
    }
}
