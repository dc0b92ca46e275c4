using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System.Globalization;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// The routing of header and footer references in a split revision.
///
/// <para>
/// Header and footer parts are keyed by their uri in the package. A source part that the revision shows
/// in more than one variant is duplicated, one copy per further variant, each with freshly numbered
/// paragraph ids. The routing tells which copy a revision part's references are to go to, and which
/// source id each duplicate id was copied from.
/// </para>
/// </summary>
internal sealed class RunnerRouting
{
    private static readonly string[] ReferenceKinds = { "header", "footer" };
    private RunnerRouting()
    {
    }

    private readonly Dictionary<string, IReadOnlyDictionary<string, string>> _routes = new();
    private readonly HashSet<string> _left = new();
    private readonly Dictionary<string, string> _copies = new();

    /// <summary>The copies made and the copy each section's reference uses, or null when nothing was duplicated.</summary>
    public RunnerSplit? Split { get; private set; }
    /// <summary>
    /// A routing with no routes: Route returns every id unchanged, SourceId maps nothing, and Split
    /// is null.
    /// </summary>
    public static readonly RunnerRouting None = new();

    public bool TryRoute(string revisionPart, string sourceId, out string? target)
    {
        if (_routes.TryGetValue(revisionPart, out var routes) && routes.TryGetValue(sourceId, out target))
            return true;
        target = null;
        // An id of a shown source part with no route of its own is still reported as routed, with
        // a null target.
        return _left.Contains(sourceId);
    }

    /// <returns>The id the serialisation is to carry: the duplicate it was routed to if the part has one</returns>
    public string? Route(string revisionPart, string? id) =>
        id != null && TryRoute(revisionPart, id, out var target) ? target : id;

    /// <returns>The source id of a duplicate the revision has been retargeted to</returns>
    public string SourceId(string id) =>
        _copies.GetValueOrDefault(id) ?? id;

    /// <summary>
    /// The routing for a revision against the source document at <paramref name="sourcePath"/>.
    /// </summary>
    /// <param name="signature">The paragraph likeness Redline is comparing by, for the duplicates to match</param>
    public static RunnerRouting ResolveFor(DocxDocument revision, string sourcePath, Side side, Func<XElement, string> signature)
    {
        using var source = DocxDocument.Open(sourcePath);
        return Resolve(revision, source, side, signature);
    }

    /// <summary>
    /// The routing for a revision against the package it was compared from.
    /// </summary>
    public static RunnerRouting Resolve(DocxDocument revision, DocxDocument source, Side side, Func<XElement, string> signature)
    {
        var lead = side == Side.Left ? DR.leftParaId : DR.rightParaId;

        var sourceMain = source.MainDocxPart;
        var revisionMain = revision.MainDocxPart;

        var partGraphs = new Dictionary<string, HashSet<string>>();
        var graphGuard = new Dictionary<string, string>();
        foreach (var part in sourceMain.HeaderParts.Concat<DocxPart>(sourceMain.FooterParts))
        {
            var graph = part.XRoot?.Descendants(XNames.W.p).Select(p => p.Attribute(XNames.W14.paraId)?.Value).OfType<string>().ToHashSet() ?? new();
            partGraphs[part.Uri.ToString()] = graph;
            foreach (var id in graph)
                graphGuard[id] = part.Uri.ToString();
        }
        var signatures = new Dictionary<string, string>();
        var liveSignatures = new Dictionary<string, string>();
        foreach (var part in revisionMain.HeaderParts.Concat<DocxPart>(revisionMain.FooterParts))
        {
            if (part.XRoot == null)
                continue;

            var paragraphs = part.XRoot.Descendants(XNames.W.p)
                .Where(p => p.Attribute(lead) != null)
                .Select(p => graphGuard.GetValueOrDefault(p.Attribute(lead)!.Value))
                .Distinct().ToArray();
            // Only a revision part whose keyed paragraphs all trace back to one single source part
            // can be routed; a part mixing sources, or with none, is skipped.
            if (paragraphs is not [string sourcePart])
                continue;

            signatures[part.Uri.ToString()] = sourcePart;
            // The joined text holds every paragraph's lead id and signature in document order, so
            // two revision parts count as the same variant only when both match paragraph for
            // paragraph.
            liveSignatures[part.Uri.ToString()] = string.Join('\u0001',
                part.XRoot.Descendants(XNames.W.p)
                    .Select(p => $"{p.Attribute(lead)?.Value}\u0002{signature(p)}"));
        }

        var sectionsOf = SectKeys(sourceMain, XNames.W14.paraId);
        var revisionSections = SectKeys(revisionMain, lead);
        // With even and odd headers on, every section is also asked for its "even" reference.
        var mirrored = Conversions.CtOnOffToBool(sourceMain.Settings?.XRoot?.Element(XNames.W.evenAndOddHeaders));

        var observed = new List<(int Section, string Kind, string Type, string Generation, string? Stored)>();
        for (var s = 0; s < sectionsOf.Count; s++)
        {
            // A section is matched to the revision section with the same key, that is the same id
            // on its paragraph or "final" for the body-level sectPr; -1 means the revision has no
            // such section.
            var match = revisionSections.FindIndex(x => x.Key == sectionsOf[s].Key);
            foreach (var kind in ReferenceKinds)
            foreach (var type in ReferenceOrder(sectionsOf[s].SectPr, mirrored))
            {
                var generation = ReferenceById(sourceMain, sectionsOf, s, kind, type);
                if (generation == null)
                    continue;
                var stored = match < 0 ? null : ReferenceById(revisionMain, revisionSections, match, kind, type);
                // The stored part is kept only if its content traces back to this same source
                // part; otherwise the reference is treated as not shown in the revision.
                observed.Add((s, kind, type, generation,
                    stored != null && signatures.GetValueOrDefault(stored) == generation ? stored : null));
            }
        }

        var routing = new RunnerRouting();
        var next = NextParaId(source);
        var copies = new List<RunnerCopy>();
        var assignments = new List<RunnerAssignment>();
        foreach (var generation in observed.GroupBy(x => x.Generation))
        {
            // Revision parts with the same content are one variant. The first variant keeps the source
            // part's paragraph ids; each further variant becomes a copy with freshly numbered ids.
            var variants = generation.Where(x => x.Stored != null).GroupBy(x => liveSignatures[x.Stored!]).ToArray();
            if (variants.Length == 0)
                continue;
            // Once any variant of a source part is shown, every paragraph id of that part counts
            // as handled, so TryRoute reports true for it even in revision parts with no route.
            routing._left.UnionWith(partGraphs[generation.Key]);

            for (var variant = 0; variant < variants.Length; variant++)
            {
                // The first variant maps every id to itself; each later one draws consecutive ids
                // from next, so with next = 0x1A and three paragraphs the second variant gets
                // 0000001A, 0000001B and 0000001C.
                var map = variant == 0
                    ? partGraphs[generation.Key].ToDictionary(id => id, id => id)
                    : partGraphs[generation.Key].ToDictionary(id => id, _ => (next++).ToString("X8", CultureInfo.InvariantCulture));
                foreach (var revisionPart in variants[variant].Select(x => x.Stored!).Distinct())
                    routing._routes[revisionPart] = map;

                if (variant == 0)
                    continue;

                copies.Add(new RunnerCopy(generation.Key, generation.First().Kind, variant, map));
                foreach (var (original, duplicate) in map)
                {
                    routing._copies[duplicate] = original;
                }
            }

            // Which copy each section's reference of this part is to use.
            if (variants.Length != 1)
            {
                // Each reference is mapped to the index of the variant group it fell in, with 0
                // being the part that kept the source ids.
                var bySection = variants
                    .SelectMany((group, copy) => group.Select(x => (x.Section, x.Kind, x.Type, Copy: copy)))
                    .ToDictionary(x => (x.Section, x.Kind, x.Type), x => x.Copy);
                // References with no revision part shown get the default 0 and stay on the source
                // part.
                assignments.AddRange(generation
                    .Select(item => new RunnerAssignment(item.Section, item.Kind, item.Type,
                        generation.Key, bySection.GetValueOrDefault((item.Section, item.Kind, item.Type)))));
            }
        }

        routing.Split = copies.Count == 0 ? null : new RunnerSplit(copies, assignments);
        return routing;
    }

    private static List<Section> SectKeys(DocxPart document, XName lead) =>
        BodySections(document).Select(sectPr =>
        {
            var paragraph = sectPr.Parent;
            return new Section(sectPr,
                paragraph!.Name == XNames.W.body
                    ? "final"
                    : paragraph.Parent?.Attribute(lead)?.Value ?? $"unkeyed:{Guid.NewGuid()}");
        }).ToList();


    /// <summary>The part uri of the section's reference of a kind and type, taken from the nearest section up to it that declares one.</summary>
    private static string? ReferenceById(DocxPart document, List<Section> sections, int section, string kind, string type)
    {
        var name = ReferenceName(kind);
        // A section without its own reference of this kind and type inherits it from the nearest
        // earlier section that declares one.
        for (var i = section; i >= 0; i--)
        {
            // Only the first reference of the requested type in a sectPr is used.
            var id = sections[i].SectPr.Elements(name).FirstOrDefault(r => r.Attribute(XNames.W.type)?.Value == type)
                ?.Attribute(XNames.R.id)?.Value;
            if (id == null)
                continue;
            // A relationship id that does not resolve ends the search with null rather than
            // falling back to an earlier section.
            return document.TryGetPartById(id, out var part) ? part.Uri.ToString() : null;
        }
        return null;
    }


    /// <summary>The effective part of a kind and type for each body section, or null where there is none.</summary>
    internal static IReadOnlyList<DocxPart?> EffectiveParts(DocxDocument document, string kind, string type)
    {
        var main = document.MainDocxPart;
        var sections = SectKeys(main, XNames.W14.paraId);
        return sections.Select((s, i) => ReferenceById(main, sections, i, kind, type) is { } uri
                ? main.HeaderParts.Concat<DocxPart>(main.FooterParts).First(p => p.Uri.ToString() == uri)
                : null)
            .ToArray();
    }

    internal static XName ReferenceName(string kind) =>
        kind == "header" ? XNames.W.headerReference : XNames.W.footerReference;

    internal static IEnumerable<XElement> BodySections(DocxPart main) =>
        main.XRoot?.Element(XNames.W.body)?.Descendants(XNames.W.sectPr).Where(s =>
        {
            var parent = s.Parent;
            // Only section properties directly in the body or in a paragraph's properties are body
            // sections; ones nested deeper, such as in tracked property changes, are left out.
            return parent != null && (parent.Name == XNames.W.body || parent.Name == XNames.W.pPr);
        }) ?? Enumerable.Empty<XElement>();
    private sealed record Section(XElement SectPr, string Key);

    /// <summary>The reference types a section can carry: default always, first with titlePg, even with even and odd headers.</summary>
    private static IEnumerable<string> ReferenceOrder(XElement sectPr, bool mirrored)
    {
        yield return "default";
        if (Conversions.CtOnOffToBool(sectPr.Element(XNames.W.titlePg)))
        {
            yield return "first";
        }
        if (mirrored)
        {
            yield return "even";
        }
    }


    private static int NextParaId(
        DocxDocument document)
    {
        var num = 0;
        foreach (var part in document.ContentParts)
        {
            foreach (var value in part.XRoot?.Descendants(XNames.W.p) ?? Enumerable.Empty<XElement>())
            {
                // Paragraph ids are read as hex; values that do not fit in an int fail to parse
                // and are ignored.
                if (int.TryParse(value.Attribute(XNames.W14.paraId)?.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result))
                    num = Math.Max(num, result);
            }
        }

        // Fresh ids start one above the highest id found in any content part, so copies do not
        // clash with existing paragraphs; with no ids at all this is 1.
        return num + 1;
    }
}
