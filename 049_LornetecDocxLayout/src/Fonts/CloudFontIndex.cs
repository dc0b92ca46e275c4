/*
 * Builds a case-insensitive map from family name to typefaces loaded from every .ttf, .otf and
 * .ttc file found recursively under the given roots, then picks the closest face for a requested
 * style. The shared Default instance scans the CloudFonts folder of each session directory in the
 * font cache under local application data. Match ranks a family's faces by StyleDistance, which
 * weights slant far above width and width far above weight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// An index, by family name, of the per-user fonts cached under
/// <c>%LOCALAPPDATA%\Microsoft\FontCache\&lt;session&gt;\CloudFonts</c>.
/// </summary>
internal sealed class CloudFontIndex
{
    /// <summary>
    /// Family name to every face loaded under that name; names differing only in case share one
    /// list, and faces accumulate across roots.
    /// </summary>
    private readonly Dictionary<string, List<SKTypeface>> _byFamily;

    public CloudFontIndex(IEnumerable<string> roots)
    {
        _byFamily = new Dictionary<string, List<SKTypeface>>(StringComparer.OrdinalIgnoreCase);
        foreach (string root in roots)
        {
            AddRoot(root);
        }
    }

    public static CloudFontIndex Default { get; } = new(CandidateRoots());

    /// <summary>
    /// Returns null for a blank or unknown family. Otherwise it keeps the lowest score, and because
    /// only a strictly smaller score replaces the best, ties go to the earliest-added face.
    /// </summary>
    public SKTypeface? Match(string family, SKFontStyle style)
    {
        if (string.IsNullOrWhiteSpace(family) || !_byFamily.TryGetValue(family, out var faces) || faces.Count == 0)
        {
            return null;
        }

        SKTypeface? best = null;
        long bestScore = long.MaxValue;
        foreach (SKTypeface face in faces)
        {
            // For an upright, normal-width, weight-400 request, an upright weight-700 face scores
            // 300 and an italic weight-400 face scores 2,000,000, so the upright bold face wins.
            long score = StyleDistance(style, face.FontStyle);
            if (score < bestScore)
            {
                bestScore = score;
                best = face;
            }
        }

        return best;
    }

    public bool IsEmpty => _byFamily.Count == 0;

    /// <summary>
    /// An error while listing a root drops that whole root. The listing is materialized inside the
    /// try so errors raised lazily during enumeration are caught there too.
    /// </summary>
    private void AddRoot(string? root)
    {
        List<string> files;
        try
        {
            if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root))
            {
                return;
            }

            files = Directory.EnumerateFiles(root, "*.*", SearchOption.AllDirectories)
                .Where(static p => IsFontFile(p))
                .ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return;
        }

        foreach (string file in files)
        {
            SKTypeface? tf = null;
            try { tf = SKTypeface.FromFile(file); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }

            // A face with no family name could never be found by Match, so it is disposed instead
            // of indexed.
            if (tf is null || string.IsNullOrWhiteSpace(tf.FamilyName))
            {
                tf?.Dispose();
                continue;
            }

            if (!_byFamily.TryGetValue(tf.FamilyName, out var list))
            {
                list = new List<SKTypeface>();
                _byFamily[tf.FamilyName] = list;
            }

            list.Add(tf);
        }
    }

    private static bool IsFontFile(string p)
    {
        string ext = Path.GetExtension(p);
        return ext.Equals(".ttf", StringComparison.OrdinalIgnoreCase)
            || ext.Equals(".otf", StringComparison.OrdinalIgnoreCase)
            || ext.Equals(".ttc", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Yields folders lazily, and yields nothing when the local application data path or the cache
    /// directory cannot be read.
    /// </summary>
    private static IEnumerable<string> CandidateRoots()
    {
        string local;
        try { local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
        catch { yield break; }
        if (string.IsNullOrWhiteSpace(local))
        {
            yield break;
        }

        string cache = Path.Combine(local, "Microsoft", "FontCache");
        string[] sessions;
        try { sessions = Directory.Exists(cache) ? Directory.GetDirectories(cache) : Array.Empty<string>(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            yield break;
        }

        foreach (string session in sessions)
        {
            string cloud = Path.Combine(session, "CloudFonts");
            if (Directory.Exists(cloud))
            {
                yield return cloud;
            }
        }
    }

    private static long StyleDistance(SKFontStyle want, SKFontStyle have)
    {
        // slant is a strong signal — an absent italic must not win a non-italic request
        int slant = SlantDistance(want.Slant, have.Slant);
        return slant * 1_000_000L
             + Math.Abs(want.Width - have.Width) * 10_000L
             + Math.Abs(want.Weight - have.Weight);
    }

    /// <summary>
    /// Italic against oblique scores 1, and either of them against upright scores 2, so a slanted
    /// request prefers another slanted face.
    /// </summary>
    private static int SlantDistance(SKFontStyleSlant want, SKFontStyleSlant have)
    {
        if (want == have)
        {
            return 0;
        }
        return want == SKFontStyleSlant.Upright || have == SKFontStyleSlant.Upright ? 2 : 1;
    }
}
