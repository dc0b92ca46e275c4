/*
 * Loads the font files directly inside one folder, in case-insensitive path order, and resolves
 * family and style requests against that fixed set. Resolve caches each family/bold/italic key. It
 * first tries same-family faces ranked by a two-point weight-and-italic score, then all loaded
 * faces, then the first loaded face. ResolveInstalled answers only for an exact family match, and
 * ResolveForCharacter swaps in any loaded face that covers a missing codepoint.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Docx.Layout.Text;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// A font environment backed by an explicit directory of user-supplied font files.
/// Accepts .ttf, .otf, and .ttc files. The first loaded typeface is used as the
/// default.
/// </summary>
internal sealed class DirectoryFontEnvironment : IFontEnvironment, IDisposable
{
    private static readonly string[] _fontExtensions = [".ttf", ".otf", ".ttc"];

    private readonly List<SKTypeface> _loadedTypefaces = new();
    private readonly SKTypeface _defaultTypeface;
    private readonly HarfBuzzTextShaper _shaper = new HarfBuzzTextShaper();
    /// <summary>
    /// Keys use ordinal string equality, so the same family in different case gets separate entries
    /// that still resolve to the same face.
    /// </summary>
    private readonly ConcurrentDictionary<(string Family, bool Bold, bool Italic), ResolvedFont> _cache = new();
    private readonly IFontMetricsProvider _fontMetrics;

    public DirectoryFontEnvironment(string directory)
    {
        _fontMetrics = new SkiaFontMetricsProvider();
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        if (!Directory.Exists(directory))
        {
            throw new DirectoryNotFoundException($"Font directory not found: {directory}");
        }

        // Load all supported font files in the directory (non-recursive).
        foreach (string fontPath in Directory.EnumerateFiles(directory)
            .Where(p => _fontExtensions.Contains(Path.GetExtension(p), StringComparer.OrdinalIgnoreCase))
            .OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
        {
            // Files that cannot be parsed return null and are skipped rather than failing
            // construction.
            SKTypeface? typeface = SKTypeface.FromFile(fontPath);
            if (typeface is not null)
            {
                _loadedTypefaces.Add(typeface);
            }
        }

        // At least one face is required, because the first face by sorted path becomes the
        // fallback for every unresolved request.
        if (_loadedTypefaces.Count == 0)
        {
            throw new InvalidOperationException($"No fonts loaded from directory: {directory}");
        }

        _defaultTypeface = _loadedTypefaces[0];
    }

    public IFontMetricsProvider Metrics => _fontMetrics;

    public ITextShaper Shaper => _shaper;

    public ResolvedFont Resolve(string family, bool bold, bool italic)
    {
        if (string.IsNullOrWhiteSpace(family))
        {
            // A blank family bypasses the cache and gets the default face; a null family is
            // recorded as an empty name.
            return new ResolvedFont(_defaultTypeface, family ?? string.Empty, bold, italic);
        }

        return _cache.GetOrAdd((family, bold, italic), key =>
        {
            SKTypeface? typeface = ResolveByProperty(key.Family, key.Bold, key.Italic);
            return new ResolvedFont(typeface ?? _defaultTypeface, key.Family, key.Bold, key.Italic);
        });
    }

    ResolvedFont? IFontEnvironment.ResolveInstalled(string family, bool bold, bool italic)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(family);

        // Unlike Resolve, this returns null when no loaded face carries the family name, which
        // lets a wrapping environment try other names first.
        SKTypeface? typeface = _loadedTypefaces
            .Where(tf => string.Equals(tf.FamilyName, family, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(tf => ScoreWeightItalic(tf, bold, italic))
            .ThenBy(tf => tf.FamilyName, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        return typeface is not null ? new ResolvedFont(typeface, family, bold, italic) : null;
    }

    /// <summary>
    /// Resolves the requested family and, when that face lacks <paramref name="codepoint"/>,
    /// falls back to a loaded face that has the glyph.
    /// </summary>
    public ResolvedFont ResolveForCharacter(string family, bool bold, bool italic, int codepoint)
    {
        ResolvedFont requested = Resolve(family, bold, italic);
        // A codepoint of zero or below stands for no particular character, so the requested face
        // is kept.
        if (codepoint <= 0 || FontCoverage.Covers(requested.Typeface, codepoint))
        {
            return requested;
        }

        // Among loaded faces covering the codepoint, the best style score wins, with ties going to
        // the alphabetically first family. The result still reports the requested family name.
        SKTypeface? covering = _loadedTypefaces
            .Where(tf => FontCoverage.Covers(tf, codepoint))
            .OrderByDescending(tf => ScoreWeightItalic(tf, bold, italic))
            .ThenBy(tf => tf.FamilyName, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        return covering is not null ? new ResolvedFont(covering, family, bold, italic) : requested;
    }

    /// <summary>
    /// Selects a typeface from loaded files matching the requested weight and italic.
    /// Loaded typefaces of the requested family are ranked first; when there are none,
    /// all loaded typefaces are ranked by weight/italic.
    /// </summary>
    private SKTypeface? ResolveByProperty(string family, bool bold, bool italic)
    {
        var matching = _loadedTypefaces
            .Where(tf => string.Equals(tf.FamilyName, family, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // With no same-family face, the nearest style from the whole set is used, so a bold
        // request for an unknown family still gets a bold face if one is loaded.
        return (matching.Count > 0 ? matching : _loadedTypefaces)
            .OrderByDescending(tf => ScoreWeightItalic(tf, bold, italic))
            .ThenBy(tf => tf.FamilyName, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault() ?? _defaultTypeface;
    }

    /// <summary>
    /// A weight-700 italic face scores 2 for a bold italic request, 1 for bold upright, and 0 for
    /// regular upright.
    /// </summary>
    private static int ScoreWeightItalic(SKTypeface tf, bool bold, bool italic)
    {
        bool weightMatch = tf.FontWeight >= 600 == bold; // SKFontStyle.Bold ≈ 700
        bool italicMatch = (tf.FontSlant != SKFontStyleSlant.Upright) == italic;
        return (weightMatch ? 1 : 0) + (italicMatch ? 1 : 0);
    }

    public void Dispose()
    {
        // Cached ResolvedFont values hold these typefaces, so results from this environment must
        // not be used after Dispose.
        foreach (var tf in _loadedTypefaces)
        {
            tf.Dispose();
        }
        _loadedTypefaces.Clear();
        _shaper.Dispose();
    }
}
