using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Everything the rewrite changed while editing one document, kept so the outcome check can run once the document is fully
/// assembled rather than once per patch.
/// </summary>
internal sealed class RewriteBackstop : IDisposable
{
    public const string StrippedMark = "/BindStripped";

    /// <summary>
    /// Held weakly per document, so the record is dropped when the document is collected; the table
    /// never calls Dispose on it.
    /// </summary>
    private static readonly ConditionalWeakTable<QPdfDoc, RewriteBackstop> Slots = new();

    /// <summary>
    /// The record kept for one document, created on first use.
    /// </summary>
    public static RewriteBackstop For(QPdfDoc doc) => Slots.GetValue(doc, _ => new RewriteBackstop());

    /// <summary>
    /// The input document as it was before the rewrite, parsed on first use.
    /// </summary>
    public QPdfDoc? Original => _original ??= _inputBytes == null ? null : QPdfDoc.Load(new MemoryStream(_inputBytes, false));
    private QPdfDoc? _original;
    private byte[]? _inputBytes;

    public void Begin(byte[] input) => _inputBytes = input;

    private readonly List<(int Page, QPdfObjectId? Properties)> _stripped = [];
    private readonly List<(int Page, QPdfObjectId Id, byte[] OriginalData)> _replaced = [];
    private readonly List<(int Page, HashSet<QPdfObjectId> Reached, HashSet<QPdfObjectId> ImageGlyphs)> _blanked = [];

    /// <summary>Records which marked-content span lost its replacement text.</summary>
    public void Stripped(QPdfDoc doc, int page, QPdfDict list)
    {
        // The marker travels with the list, so a copy that has no object id of its own is still
        // found by Reachable.
        list.ReplaceKey(StrippedMark, doc.CreateInteger(page));
        // A direct list has no id, so only its marker can show that it is still reachable.
        _stripped.Add((page, list.IsIndirect() ? list.GetId() : null));
    }

    /// <summary>Records which content stream was replaced, with its pre-replacement bytes.</summary>
    public void Replaced(int page, QPdfStream original) =>
        _replaced.Add((page, original.GetId(), original.GetRawData()));

    /// <summary>
    /// Records which page's blanking loop ran, the set of streams its recolour closures reach, and the glyph programs that draw
    /// images on any of them.
    /// </summary>
    public void Blanked(int page, HashSet<QPdfObjectId> reached, HashSet<QPdfObjectId> imageGlyphs) =>
        _blanked.Add((page, reached, imageGlyphs));

    /// <summary>
    /// Every object id reachable from <paramref name="roots"/>, not descending into page or page-tree dictionaries.
    /// </summary>
    public static HashSet<QPdfObjectId> Reach(IEnumerable<QPdfObject> roots)
    {
        var seen = new HashSet<QPdfObjectId>();
        var walk = new Stack<QPdfObject>(roots);
        while (walk.Count > 0)
        {
            var node = walk.Pop();
            // Direct objects have no id and are walked each time they are met. Indirect ones are
            // walked once, which also ends reference cycles.
            if (node.IsIndirect() && !seen.Add(node.GetId())) continue;
            switch (node)
            {
                case QPdfStream s:
                    walk.Push(s.GetDict());
                    break;
                case QPdfDict d:
                    // Stopping at pages keeps a /Parent link inside a resource from pulling every
                    // page into the set.
                    if (d.GetValueOrDefault<QPdfName>("/Type")?.Value is "/Page" or "/Pages") break;
                    foreach (var k in d.GetKeys()) walk.Push(d.GetKey(k));
                    break;
                case QPdfArray a:
                    foreach (var item in a.Items) walk.Push(item);
                    break;
            }
        }
        // Only indirect ids are collected; direct objects never appear in the result.
        return seen;
    }

    /// <summary>
    /// The offending pages.
    /// </summary>
    public IReadOnlyList<PageOutcome.Unsafe> Check(QPdfDoc doc, PdfDocument source)
    {
        // Nothing was recorded, so the whole-document walk is skipped.
        if (_stripped.Count == 0 && _replaced.Count == 0 && _blanked.Count == 0) return [];
        var (confined, strippedPages) = Reachable(doc);
        var unsafes = new List<PageOutcome.Unsafe>();

        // A stripped list that is still reachable, or whose marker still turns up anywhere in the document.
        foreach (var page in _stripped.Where(s => s.Properties != null && confined.Contains(s.Properties.Value)).Select(s => s.Page)
                     .Concat(strippedPages).Distinct())
            unsafes.Add(new(page, "namedReplacementTextReachable",
                "a stripped /Properties list or its text"));

        // A replaced stream that is still reachable with its original bytes, and that the original document draws nowhere.
        foreach (var (page, id, originalData) in _replaced)
        {
            // A stream no longer reachable from the trailer cannot be drawn.
            if (!confined.Contains(id)) continue;
            if (doc.GetObject(id.Id, id.Generation) is not QPdfStream stream) continue;
            // Changed bytes mean the stream now holds replacement content.
            if (!stream.GetRawData().AsSpan().SequenceEqual(originalData)) continue;
            // Content the input document also draws elsewhere may stay.
            if (LetterMaps.DrawnAnywhere(source, id)) continue;
            unsafes.Add(new(page, "retiredContentReachable", $"{id.Id} {id.Generation} R"));
        }

        // A blanked set that still reaches an image-drawing glyph program, or a reachable stream that no page resource, annotation
        // appearance, form resource or optional-content dictionary accounts for.
        if (_blanked.Count > 0)
        {
            var pages = doc.EnumeratePages().ToList();
            // Pages or annotations without /Resources or /AP, and a missing /DR or /OCProperties,
            // give nulls that OfType drops before the walk.
            var reached = Reach(pages.Select(p => p.GetHandle().GetInheritedOrDefault<QPdfDict>("/Resources"))
                .Concat(pages.SelectMany(p => p.Annots?.Items.OfType<QPdfDict>() ?? []).Select(a => a.GetValueOrDefault<QPdfDict>("/AP")))
                .Append(doc.Root.GetValueOrDefault<QPdfDict>("/AcroForm")?.GetValueOrDefault<QPdfDict>("/DR"))
                .Append(doc.Root.GetValueOrDefault<QPdfDict>("/OCProperties"))
                .OfType<QPdfObject>());
            foreach (var (page, set, imageGlyphs) in _blanked)
            {
                if (imageGlyphs.Overlaps(confined)) unsafes.Add(new(page, "type3ImageGlyphShared",
                    "a Type3 font whose glyphs draw images stays reachable"));
                // One unaccounted id is enough to flag the page, and only the first is named.
                foreach (var id in set.Where(id => confined.Contains(id) && !reached.Contains(id)).Take(1))
                    unsafes.Add(new(page, "wholePageResourceReachable", $"{id.Id} {id.Generation} R"));
            }
        }
        // At most one outcome is kept per page and reason, with the first recorded detail.
        return unsafes.DistinctBy(u => (u.Page, u.Reason)).ToList();
    }

    /// <summary>
    /// Every object id reachable from the trailer, with the pages recorded on every reachable stripped marker.
    /// </summary>
    internal static (HashSet<QPdfObjectId> Confined, HashSet<int> Stripped) Reachable(QPdfDoc doc)
    {
        var seen = new HashSet<QPdfObjectId>();
        var strippedPages = new HashSet<int>();
        var walk = new Stack<QPdfObject>(new[] { doc.Trailer });
        while (walk.Count > 0)
        {
            var node = walk.Pop();
            if (node.IsIndirect() && !seen.Add(node.GetId())) continue;
            switch (node)
            {
                case QPdfStream s:
                    walk.Push(s.GetDict());
                    break;
                case QPdfDict d:
                    // A list the edits stripped carries the page it was stripped on.
                    if (d.GetValueOrDefault<QPdfInteger>(StrippedMark) is { } strippedPage) strippedPages.Add(strippedPage.Value);
                    foreach (var k in d.GetKeys()) walk.Push(d.GetKey(k));
                    break;
                case QPdfArray a:
                    foreach (var item in a.Items) walk.Push(item);
                    break;
            }
        }
        return (seen, strippedPages);
    }

    public void Dispose()
    {
        // Only the parsed original is released. The input bytes stay, so Original parses them
        // again if asked.
        _original?.Dispose();
        _original = null;
    }
}
