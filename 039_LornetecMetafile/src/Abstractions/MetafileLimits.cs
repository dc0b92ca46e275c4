using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Lornetec.Metafile.Dib;
using SkiaSharp;

namespace Lornetec.Metafile.Abstractions;

/// <summary>
/// Options of a metafile play: limits, color transform, halftone sampling and
/// the EMF+ dual-stream policy.
/// </summary>
internal sealed record MetafilePlayOptions
{
    public static MetafilePlayOptions Default { get; } = new();

    public MetafileLimits Limits { get; init; } = MetafileLimits.Default;

    /// <summary>
    /// Optional color mapping applied by the player. Unset means source colors
    /// are used as they are.
    /// </summary>
    public Func<SKColor, SKColor>? ColorTransform { get; init; }

    public SKSamplingOptions HalftoneSampling { get; init; } =
        new(SKFilterMode.Linear, SKMipmapMode.None);

    /// <summary>
    /// Read from the environment each time an options instance is built without an explicit
    /// DualPolicy. Default is one shared instance, so it keeps the value read when it was created.
    /// </summary>
    public EmfPlusDualPolicy DualPolicy { get; init; } = EmfPlusDualPolicies.FromEnvironment();

    // Record budget of the current play, shared with nested plays.
    internal PlayBudget? Budget { get; init; }

    // Nesting depth of the current play.
    internal int NestingDepth { get; init; }
}

/// <summary><see cref="EmfPlusDualPolicy"/> presets and the environment switch.</summary>
internal static class EmfPlusDualPolicies
{
    public const EmfPlusDualPolicy Default = EmfPlusDualPolicy.EmfPlus;

    /// <summary>
    /// Host switch: <c>DOCX_METAFILE_EMFPLUS</c> = <c>dual</c>/<c>emfplus</c>/<c>emf+</c>/<c>plus</c>
    /// selects <see cref="EmfPlusDualPolicy.EmfPlus"/>; <c>fallback</c>/<c>gdi</c> selects
    /// <see cref="EmfPlusDualPolicy.Fallback"/>; unset or unrecognized keeps the default.
    /// </summary>
    public static EmfPlusDualPolicy FromEnvironment()
        => Parse(Environment.GetEnvironmentVariable("DOCX_METAFILE_EMFPLUS"));

    /// <summary>
    /// Matching ignores case and surrounding whitespace. Null, empty and unknown values all fall
    /// back to Default.
    /// </summary>
    public static EmfPlusDualPolicy Parse(string? value) => value?.Trim().ToLowerInvariant() switch
    {
        "dual" or "emfplus" or "emf+" or "plus" => EmfPlusDualPolicy.EmfPlus,
        "fallback" or "gdi" => EmfPlusDualPolicy.Fallback,
        _ => Default,
    };
}

/// <summary>
/// A record budget: each spend takes from the remaining count and fails,
/// leaving it unchanged, when the request exceeds what is left.
/// </summary>
internal sealed class PlayBudget(long records)
{
    private long _remaining = records;

    public bool TrySpend(long records)
    {
        // A request larger than what is left fails without spending anything, so a partial spend
        // never happens. The count is not synchronized, so plays sharing one budget on different
        // threads are not coordinated here.
        if (records > _remaining)
        {
            return false;
        }
        _remaining -= records;
        return true;
    }
}

/// <summary>
/// Metafile font resolver backed by Skia's default font manager, caching the
/// match per face, weight, slant and codepoint.
/// </summary>
internal sealed class SkiaMetafileFonts : IMetafileFonts
{
    public static SkiaMetafileFonts Shared { get; } = new();
    private readonly Lock _gate = new();
    private readonly Dictionary<(string Face, int Weight, bool Italic,
        int Codepoint), SKTypeface> _cache = [];

    public SKTypeface Resolve(string face, int weight, bool italic,
        MetafileCharset charset, int codepoint)
    {
        // Charset is not part of the key, so two calls that differ only in charset share one
        // cached face.
        var key = (face, weight, italic, codepoint);
        // The lock spans the lookup and the match, so concurrent callers for one key resolve it
        // once, while all resolves are serialized.
        lock (_gate)
        {
            if (_cache.TryGetValue(key, out var cached))
            {
                return cached;
            }
            // Weight 0 means normal and is mapped to 400. Width 5 is the normal width.
            var style = new SKFontStyle(
                System.Math.Clamp(weight == 0 ? 400 : weight, 1, 1000), 5,
                italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
            SKTypeface? typeface = null;
            if (codepoint > 0)
            {
                typeface = SKFontManager.Default.MatchFamily(face, style);
                using var font = typeface is null ? null : new SKFont(typeface, 12f);
                // If the family is missing or lacks a glyph for the codepoint, the match falls
                // back to a face that has that character.
                if (font is null || font.GetGlyph(codepoint) == 0)
                {
                    // No language hints: match on the codepoint alone.
                    typeface = SKFontManager.Default.MatchCharacter(face, style,
                        System.Array.Empty<string>(), codepoint);
                }
            }
            // Falls back step by step: the family face, then Arial, then Skia's default. The
            // cached value is therefore never null.
            typeface ??= SKFontManager.Default.MatchFamily(face, style)
                ?? SKFontManager.Default.MatchFamily("Arial", style)
                ?? SKTypeface.Default;
            _cache[key] = typeface;
            return typeface;
        }
    }

    // Glyphs are drawn with the resolved face unchanged.
    public SKTypeface InkFace(SKTypeface face, System.ReadOnlySpan<ushort> glyphs) => face;
}
