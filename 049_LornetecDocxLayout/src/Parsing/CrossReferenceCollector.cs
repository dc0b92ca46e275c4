using System.IO.Packaging;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Recursive walks across every story of a document (body, headers, footers, footnotes, endnotes), collecting the bookmark names in scope
/// (including those of nested alt-chunk parts) and the field <c>PAGEREF</c> targets that resolve to one of them.
/// </summary>
internal static class CrossReferenceCollector
{
    /// <summary>
    /// Bounds alt-chunk recursion so a chunk that embeds itself, directly or through a chain, stops
    /// after eight nested levels.
    /// </summary>
    private const int MaxChunkDepth = 8;

    /// <summary>
    /// Every <c>&lt;w:bookmarkStart w:name="…"/&gt;</c> in the MAIN body + main body headers/footers/footnotes/endnotes and every alt-chunk part (flat).
    /// Used to decide which field instruction targets are "in scope" (a bookmark exists for them).
    /// </summary>
    internal static IReadOnlySet<string> CollectBookmarkNames(MainDocumentPart? main)
    {
        // Names compare case-insensitively, so "Ref1" and "ref1" count as one bookmark; the
        // page-ref targets use the same comparer so the later intersection matches.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (main is null)
        {
            return names;
        }
        foreach (var story in StoryRoots(main))
        {
            ScanForBookmarks(story, names);
        }

        // Starts at depth 0 for chunks hung off the main document's own parts; their stories are
        // scanned inside the recursion, not here.
        ScanPartsForBookmarks(main, names, 0);
        return names;
    }

    // Recurse into nested <w:altChunk> parts (and THEIR chunks…) to collect their bookmarks; depth-bounded (`depth`) against a crafted chunk.

    private static void ScanPartsForBookmarks(MainDocumentPart main, HashSet<string> names, int depth)
    {
        if (depth >= MaxChunkDepth)
        {
            return;
        }
        foreach (var storyPart in AllStories(main))
        {
            foreach (var chunk in storyPart.GetPartsOfType<AlternativeFormatImportPart>())
            {
                // Only chunks that are themselves word-processing packages are opened; other
                // imported formats are skipped.
                if (!AltChunkImporter.IsWordprocessingMlChunk(chunk.ContentType))
                {
                    continue;
                }
                try
                {
                    using var stream = chunk.GetStream(FileMode.Open, FileAccess.Read);
                    // The chunk is repaired before opening; the streams and package are disposed
                    // at the end of each iteration, even when an exception is caught.
                    using var repaired = PackageRepair.Repair(stream);
                    using var pkg = WordprocessingDocument.Open(repaired, false);
                    if (pkg.MainDocumentPart is { } chunkMain)
                    {
                        foreach (var story in StoryRoots(chunkMain))
                        {
                            ScanForBookmarks(story, names);
                        }

                        // Recurses after this chunk's own stories are scanned, so names from
                        // deeper chunks are added to the same flat set.
                        ScanPartsForBookmarks(chunkMain, names, depth + 1);
                    }
                }
                catch (Exception ex) when (ex is InvalidOperationException or FileFormatException or OpenXmlPackageException or IOException or System.Xml.XmlException)
                {
                    // Tolerate unreadable chunks.
                }
            }
        }
    }

    private static IEnumerable<OpenXmlPart> AllStories(MainDocumentPart main)
    {
        // The main part comes first, then headers, footers, footnotes and endnotes; a document
        // without notes parts yields fewer stories.
        yield return main;

        foreach (var h in main.HeaderParts)
        {
            yield return h;
        }

        foreach (var f in main.FooterParts)
        {
            yield return f;
        }

        if (main.FootnotesPart is { } fn)
        {
            yield return fn;
        }

        if (main.EndnotesPart is { } en)
        {
            yield return en;
        }
    }

    private static IEnumerable<OpenXmlElement?> StoryRoots(MainDocumentPart main) => AllStories(main).Select(Sub);

    /// <summary>
    /// Parts with no matching root type map to null, which both scanners treat as an empty story.
    /// </summary>
    private static OpenXmlElement? Sub(OpenXmlPart story) => story switch
    {
        MainDocumentPart m => m.Document,
        HeaderPart h => h.Header,
        FooterPart f => f.Footer,
        FootnotesPart fn => fn.Footnotes,
        EndnotesPart en => en.Endnotes,
        _ => null
    };

    private static void ScanForBookmarks(OpenXmlElement? root, HashSet<string> names)
    {
        if (root is null)
        {
            return;
        }
        foreach (var e in root.Descendants())
        {
            switch (e)
            {
                // Bookmarks with a missing or empty name are ignored.
                case BookmarkStart b when (string?)b.Name is { } name && name.Length > 0:
                    names.Add(name);
                    break;
                // An unknown Word block is scanned through its retyped form, since its raw
                // children are not typed bookmarks.
                case OpenXmlUnknownElement u when Expand(u) is { } c:
                    ScanForBookmarks(c, names);
                    break;
            }
        }
    }

    // An outermost unknown Word block is retyped by DocxParser.MaybeRetypeUnknownWordBlock so its content can be walked;
    // both walkers defer to that single rule.
    private static OpenXmlElement? Expand(OpenXmlElement element) =>
        (DocxParser.IsUnknownWordBlock(element) && !element.Ancestors().Any(DocxParser.IsUnknownWordBlock)
            ? DocxParser.MaybeRetypeUnknownWordBlock(element)
            : null) is { } c && !ReferenceEquals(c, element)
            ? c
            : null;

    /// <summary>
    /// Every <c>PAGEREF</c> field in the MAIN body + main body headers/footers/footnotes/endnotes whose target is a bookmark
    /// present in <paramref name="presentBookmarks"/>, so a dangling ref stays unresolved while a target that defines a bookmark
    /// is kept.
    /// </summary>
    internal static IReadOnlySet<string> CollectPageRefTargets(MainDocumentPart? main, IReadOnlySet<string> presentBookmarks)
    {
        // With no bookmarks in scope no target could survive the intersection, so the walk is
        // skipped.
        if (main is null || presentBookmarks.Count == 0)
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
        var targets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var story in StoryRoots(main))
        {
            ScanForPageRefs(story, targets);
        }

        // Drops targets with no matching bookmark, so a dangling reference is not reported as
        // resolvable.
        targets.IntersectWith(presentBookmarks);
        return targets;
    }

    private static void ScanForPageRefs(OpenXmlElement? root, HashSet<string> targets)
    {
        if (root is null)
        {
            return;
        }
        // One builder per open complex field; nested fields push their own, so inner instruction
        // text does not mix into the outer one.
        var stack = new Stack<StringBuilder>();
        foreach (var e in root.Descendants())
        {
            switch (e)
            {
                case SimpleField s:
                    Consider(s.Instruction?.Value, targets);
                    break;
                case FieldChar f when OoxmlToken.RawText(f.FieldCharType) == "begin":
                    stack.Push(new StringBuilder());
                    break;
                // An end with no matching begin is ignored because TryPop fails.
                case FieldChar f when OoxmlToken.RawText(f.FieldCharType) == "end" && stack.TryPop(out var sb):
                    Consider(sb.ToString(), targets);
                    break;
                // Instruction text outside any begin/end pair is discarded.
                case FieldCode c when stack.TryPeek(out var sb):
                    sb.Append(c.Text);
                    break;
                // Deleted field code still counts as instruction text.
                case DeletedFieldCode d when stack.TryPeek(out var sb):
                    sb.Append(d.Text);
                    break;
                case OpenXmlUnknownElement u when Expand(u) is { } c:
                    ScanForPageRefs(c, targets);
                    break;
            }
        }
    }

    private static void Consider(string? instruction, HashSet<string> targets)
    {
        // A target is kept only when the instruction classifies as PAGEREF and a reference target
        // can be parsed from it.
        if (!string.IsNullOrEmpty(instruction) && FieldInstructionParser.Classify(instruction) == FieldKind.PageRef
            && FieldInstructionParser.ReferenceTarget(instruction) is { } target)
        {
            targets.Add(target);
        }
    }
}
