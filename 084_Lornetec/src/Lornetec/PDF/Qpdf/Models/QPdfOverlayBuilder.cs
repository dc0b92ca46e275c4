/*
 * Adds vector overlays to PDF pages and reuses or creates the graphics-state entries (blend mode
 * and opacity) that each path needs. A caller gets a builder from ForDocument and calls DrawPath
 * or DrawPaths, which map each path into PDF coordinates through the page's overlay geometry.
 * ResolveExtGState then finds or adds a matching /ExtGState entry, and the content is appended to
 * the page. Two dictionaries live for the builder's lifetime: PageCache, so each page index maps
 * to one QPdfPage, and GsByComposite, so a repeated blend/opacity combination in the same resource
 * scope returns the same name without scanning again.
 */
using System.Text;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Qpdf.Overlay;
using Path = Lornetec.PDF.Common.Drawing.Path;

namespace Lornetec.PDF.Qpdf.Models;

public sealed class QPdfOverlayBuilder
{
    private enum ResolutionKind
    {
        SharedExtGState,
        SharedResources,
        OwnPage,
    }

    /// <summary>
    /// Identifies the dictionary where a graphics-state entry was placed, so that pages sharing
    /// that dictionary also share cached names. Equality and hashing combine all three fields.
    /// </summary>
    private readonly struct GsScope : IEquatable<GsScope>
    {
        private readonly ResolutionKind Kind;
        private readonly int Id;
        private readonly int Generation;

        public GsScope(ResolutionKind kind, int id, int generation)
        {
            Kind = kind;
            Id = id;
            Generation = generation;
        }

        public override string ToString()
        {
            StringBuilder sb = new();
            sb.Append("GsScope");
            {
                sb.Append(" { ");
                if (PrintMembers(sb))
                {
                    sb.Append(' ');
                }
                sb.Append('}');
            }
            return sb.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Kind = ");
            builder.Append(Kind.ToString());
            builder.Append(", Id = ");
            builder.Append(Id.ToString());
            builder.Append(", Generation = ");
            builder.Append(Generation.ToString());
            return true;
        }

        public static bool operator !=(GsScope left, GsScope right) => !(left == right);
        public static bool operator ==(GsScope left, GsScope right) => left.Equals(right);

        public override int GetHashCode() {
            return (((EqualityComparer<ResolutionKind>.Default.GetHashCode(Kind) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(Id)) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(Generation);
        }

        public override bool Equals(object? obj)
        {
            return obj is GsScope c && Equals(c);
        }

        public bool Equals(GsScope other)
        {
            return EqualityComparer<ResolutionKind>.Default.Equals(Kind, other.Kind) && EqualityComparer<int>.Default.Equals(Id, other.Id) && EqualityComparer<int>.Default.Equals(Generation, other.Generation);
        }

        public void Deconstruct(out ResolutionKind kind, out int id, out int generation)
        {
            kind = Kind;
            id = Id;
            generation = Generation;
        }
    }

    private readonly QPdfDoc Doc;
    private readonly Dictionary<int, QPdfPage> PageCache = [];
    /// <summary>
    /// Keyed by scope, blend mode and the two alpha values as passed to ResolveExtGState, each
    /// 0–255; the value is the /ExtGState key name.
    /// </summary>
    private readonly Dictionary<(GsScope Scope, BlendMode Mode, int stroke, int fill), string> GsByComposite = [];

    private QPdfOverlayBuilder(QPdfDoc doc)
    {
        this.Doc = doc;
    }

    public static QPdfOverlayBuilder ForDocument(QPdfDoc doc) => new(doc);

    private QPdfContext Ctx => Doc.Context;

    public PdfOverlayGeometry Geometry(int pageIndex) => GetPage(pageIndex).OverlayGeometry;

    public QPdfOverlayBuilder DrawPath(int pageIndex, Path path)
        => DrawPaths(pageIndex, [path]);

    /// <summary>
    /// All paths are concatenated into a single content segment, one line each, so the page gets at
    /// most one new stream per call. A missing Fill or Stroke counts as alpha 255.
    /// </summary>
    public QPdfOverlayBuilder DrawPaths(int pageIndex, IEnumerable<Path> paths)
    {
        var page = GetPage(pageIndex);
        var xf = page.OverlayGeometry.ToPdfCoordinates;
        var sb = new StringBuilder();
        foreach (var path in paths)
        {
            // The fill alpha goes into the strokeAlpha parameter and the stroke alpha into
            // fillAlpha. Inside ResolveExtGState, the first value becomes /ca and the second
            // becomes /CA.
            string? gsName = ResolveExtGState(page, pageIndex, path.BlendMode, path.Fill?.Color.A ?? 255,
                path.Stroke?.Color.A ?? 255);
            sb.Append(PdfContentPath.Build(path.TransformBy(xf), gsName)).Append('\n');
        }
        // An empty path sequence leaves the page's content untouched.
        if (sb.Length > 0)
        {
            page.AppendContent(sb.ToString());
        }
        return this;
    }

    /// <summary>
    /// Caching the QPdfPage means its lazily built OverlayGeometry is computed once per page index.
    /// An index outside 0..PageCount-1 throws before any lookup.
    /// </summary>
    private QPdfPage GetPage(int pageIndex)
    {
        if (pageIndex < 0 || pageIndex >= Doc.PageCount)
        {
            throw new InvalidOperationException($"Could not draw overlay - page index out of range: {pageIndex}.");
        }
        if (!PageCache.TryGetValue(pageIndex, out var doc))
        {
            PageCache[pageIndex] = doc = Doc.GetPage(pageIndex);
        }
        return doc;
    }

    /// <summary>
    /// Returns null when no graphics state is needed. Otherwise it returns a cached name, the name
    /// of a compatible existing entry, or a newly added /DftGSn entry. For example, alpha 128 gives
    /// 128/255 ≈ 0.50196.
    /// </summary>
    private string? ResolveExtGState(QPdfPage page, int pageIndex, BlendMode mode, int strokeAlpha, int fillAlpha)
    {
        if (mode == BlendMode.Normal && strokeAlpha == 255 && fillAlpha == 255)
        {
            return null;
        }

        QPdfDict resources = page.GetOrCreateEffectiveResources();
        string wantedBm = "/" + mode.ToString();
        double ca = strokeAlpha / 255.0;
        double CA = fillAlpha / 255.0;
        // A missing /ExtGState, or one that is not a dictionary, yields null, and a fresh
        // dictionary is written under that key below.
        var gsParent = resources.TryGetValue("/ExtGState", out var e) ? e as QPdfDict : null;

        var scope = GetGsScope(page, pageIndex, resources, gsParent);

        // A null scope disables caching, so every call then rescans the entries.
        if (scope is { } matterScope && GsByComposite.TryGetValue((matterScope, mode, strokeAlpha, fillAlpha), out var cached))
        {
            return cached;
        }

        QPdfDict ExtGStateDir;
        if (gsParent == null)
        {
            ExtGStateDir = Ctx.CreateDict();
            resources.ReplaceKey("/ExtGState", ExtGStateDir);
        }
        else
        {
            ExtGStateDir = gsParent;
            // Any existing compatible entry is reused, including entries this builder did not
            // create. The first match in key order wins.
            foreach (var key in ExtGStateDir.GetKeys())
            {
                if (!ExtGStateDir.TryGetValue(key, out var valObj) || valObj is not QPdfDict gsValDict)
                {
                    continue;
                }
                if (IsCompatible(gsValDict, wantedBm, ca, CA))
                {
                    return CacheExtGstateScopeEntry(scope, mode, strokeAlpha, fillAlpha, key);
                }
            }
        }
        // The name is made unique within this dictionary, so existing entries are never
        // overwritten.
        string gsName = UniqueGsName(ExtGStateDir, "/DftGS");
        var gs = Ctx.CreateDict();
        gs.ReplaceKey("/Type", Ctx.CreateName("/ExtGState"));
        gs.ReplaceKey("/BM", Ctx.CreateName(wantedBm));
        gs.ReplaceKey("/ca", Ctx.CreateReal(ca));
        gs.ReplaceKey("/CA", Ctx.CreateReal(CA));
        ExtGStateDir.ReplaceKey(gsName, gs);
        return CacheExtGstateScopeEntry(scope, mode, strokeAlpha, fillAlpha, gsName);
    }

    private string? CacheExtGstateScopeEntry(GsScope? scope, BlendMode mode, int strokeAlpha, int fillAlpha, string name)
    {
        if (scope is { } key)
        {
            GsByComposite[(key, mode, strokeAlpha, fillAlpha)] = name;
        }
        return name;
    }

    /// <summary>
    /// The OwnPage scope uses the page index with generation 0 as its id. Its separate Kind keeps
    /// it from colliding with a real object id. Null is returned when the resources come direct
    /// from a parent node and are neither indirect nor on the page itself.
    /// </summary>
    private static GsScope? GetGsScope(QPdfPage page, int pageIndex, QPdfDict resources, QPdfDict? existingGs)
    {
        // Prefer an indirect /ExtGState, then indirect /Resources, and fall back to the page's own /Resources.
        if (existingGs is { } gs && gs.IsIndirect())
        {
            var id = gs.GetId();
            return new GsScope(ResolutionKind.SharedExtGState, id.Id, id.Generation);
        }
        if (resources.IsIndirect())
        {
            var id = resources.GetId();
            return new GsScope(ResolutionKind.SharedResources, id.Id, id.Generation);
        }
        if (page.HasKey("/Resources"))
        {
            return new GsScope(ResolutionKind.OwnPage, pageIndex, 0);
        }
        return null;
    }

    /// <summary>
    /// The blend mode must match by name. Both opacities must be present as numbers within 0.0001
    /// of the wanted values, so an entry lacking /ca or /CA never matches.
    /// </summary>
    private static bool IsCompatible(QPdfDict gs, string wantedBm, double ca, double CA)
    {
        if (gs.TryGetValue("/BM", out var bmObj) && bmObj is QPdfName name &&
            name.Value == wantedBm)
        {
            var existingCa = ReadNumber(gs, "/ca");
            if (existingCa is { } caValue && Math.Abs(caValue - ca) < 0.0001)
            {
                var existingCA = ReadNumber(gs, "/CA");
                return existingCA is { } caFill && Math.Abs(caFill - CA) < 0.0001;
            }
        }
        return false;
    }

    /// <summary>
    /// Accepts real or integer objects. Any other type, or a missing key, gives null.
    /// </summary>
    private static double? ReadNumber(QPdfDict dict, string key)
    {
        return dict.TryGetValue(key, out var v) ? v switch
        {
            QPdfReal r => r.AsDouble(),
            QPdfInteger i => i.Value,
            _ => null,
        } : null;
    }

    /// <summary>
    /// Counts up from 0 until the key is free. With /DftGS0 and /DftGS1 present, it returns
    /// /DftGS2.
    /// </summary>
    private static string UniqueGsName(QPdfDict dict, string startsWith)
    {
        var keys = dict.GetKeys();
        int n = 0;
        while (keys.Contains($"{startsWith}{n}"))
        {
            n++;
        }
        return $"{startsWith}{n}";
    }
}
