/*
 * Per source document, tracks which form and image XObject references each page still draws, and
 * uses that map to edit the qpdf copy. Walk parses a page into a LetterMap and refuses it on
 * error. RetireOriginals records what the page keeps, builds the whole-document map once, and then
 * rewrites or blanks the originals no page reaches. Blanked records a page that draws nothing.
 * Each page's recorded set replaces its parsed set from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using UglyToad.PdfPig;
using Lornetec.PDF.Qpdf;


namespace Lornetec.Bind.Pdf;

/// <summary>
/// The whole-doc letter map state, built once per source document and
/// memoised alongside it: which form XObjects and images each page still
/// draws, so originals that no page reaches any more can be retired.
///
/// A page whose parse fails marks the document, and every later walk
/// refuses with "letterMapMismatch".
/// </summary>
internal static class LetterMaps
{
    private sealed class DocumentState
    {
        /// <summary>
        /// Set when parsing a page throws, in either BuildReachability or Walk; Walk checks it
        /// first and refuses every later page.
        /// </summary>
        public bool ParseFailed;
        /// <summary>
        /// Null until BuildReachability succeeds. Keys are 1-based page numbers.
        /// </summary>
        public Dictionary<int, HashSet<global::UglyToad.PdfPig.Core.IndirectReference>> Reachable;
        /// <summary>
        /// Sets recorded by SetPage; BuildReachability uses them in place of parsing those pages.
        /// </summary>
        public Dictionary<int, HashSet<global::UglyToad.PdfPig.Core.IndirectReference>> PageOverrides = new Dictionary<int, HashSet<global::UglyToad.PdfPig.Core.IndirectReference>>();
    }
    /// <summary>
    /// The table is keyed weakly by the document, so an entry lasts only as long as its document.
    /// </summary>
    private static readonly ConditionalWeakTable<global::UglyToad.PdfPig.PdfDocument, DocumentState> States = new ConditionalWeakTable<global::UglyToad.PdfPig.PdfDocument, DocumentState>();
    /// <summary>
    /// Returns false both when the reference is unreached and when no reachability has been built
    /// yet. The qpdf id and generation are turned into a PdfPig reference for the lookup.
    /// </summary>
    public static bool DrawnAnywhere(global::UglyToad.PdfPig.PdfDocument source, QPdfObjectId id)
    {
        DocumentState state;
        if (States.TryGetValue(source, out state) && (state.Reachable != null))
        {
            return state.Reachable.Values.Any((HashSet<global::UglyToad.PdfPig.Core.IndirectReference> d) => d.Contains(new global::UglyToad.PdfPig.Core.IndirectReference(id.Id, id.Generation)));
        }
        return false;
    }
    private static DocumentState GetState(global::UglyToad.PdfPig.PdfDocument document)
    {
        return States.GetValue(document, delegate (global::UglyToad.PdfPig.PdfDocument s)
        {
            // Runs only when the document first gets state, so the page factory and optional
            // layers are registered once per document.
            s.AddPageFactory<LetterMap, LetterMapFactory>();
            OptionalLayers.Register(s);
            return new DocumentState();
        });
    }
    public static string RetireOriginals(global::UglyToad.PdfPig.PdfDocument source, QPdfDoc doc, int page, LetterMap map, IReadOnlyList<System.ValueTuple<ContentFrame, QPdfStream>> cloned, IReadOnlyCollection<System.ValueTuple<ContentFrame, int, global::UglyToad.PdfPig.Core.IndirectReference>> images, IReadOnlyCollection<System.ValueTuple<ContentFrame, int>> removed)
    {
        DocumentState state = GetState(source);
        // Pairs of (frame, Do operator index) whose draw is either swapped for a replacement image
        // or removed.
        HashSet<System.ValueTuple<ContentFrame, int>> replaced = images.Select((System.ValueTuple<ContentFrame, int, global::UglyToad.PdfPig.Core.IndirectReference> i) => new System.ValueTuple<ContentFrame, int>(i.Item1, i.Item2)).Concat(removed).ToHashSet<System.ValueTuple<ContentFrame, int>>();
        // Cloned frames, and child frames drawn by a replaced Do, are excluded, so their original
        // forms don't count as still drawn by this page. Images at replaced positions are dropped
        // as well.
        HashSet<global::UglyToad.PdfPig.Core.IndirectReference> referenced = Referenced(map, map.Frames().Where((ContentFrame f) => ((f.Parent != null) && replaced.Contains(new System.ValueTuple<ContentFrame, int>(f.Parent, f.DoOp)))).Concat(cloned.Select<System.ValueTuple<ContentFrame, QPdfStream>, ContentFrame>((System.ValueTuple<ContentFrame, QPdfStream> c) => c.Item1)).ToHashSet<ContentFrame>(), replaced);
        // Recorded before the early return, so later reachability sees this page's reduced set
        // even when nothing needs retiring.
        SetPage(state, page, referenced);
        if (((cloned.Count == 0) && (images.Count == 0)))
        {
            return null;
        }
        Dictionary<int, HashSet<global::UglyToad.PdfPig.Core.IndirectReference>> reachable = BuildReachability(state, source);
        if (reachable == null)
        {
            // Refusals are returned as a code, not thrown; null means success.
            return "formReachabilityUnknown";
        }
        // Grouped by the original form, because several frames may be cloned from the same form.
        foreach (System.Linq.IGrouping<global::UglyToad.PdfPig.Core.IndirectReference, System.ValueTuple<ContentFrame, QPdfStream>> group in (from c in cloned
                                                                                                                                               group c by c.Item1.Form.Value))
        {
            // Retired only when no page, this one included, still reaches the original.
            if (!reachable.Values.Any((HashSet<global::UglyToad.PdfPig.Core.IndirectReference> d) => d.Contains(group.Key)))
            {
                QPdfStream original = (QPdfStream)doc.GetObject((int)group.Key.ObjectNumber, group.Key.Generation);
                // Only the first clone of a group is copied into the original; the other clones in
                // the group are not used here.
                QPdfStream clone = group.First<System.ValueTuple<ContentFrame, QPdfStream>>().Item2;
                original.ReplaceData(clone.GetData());
                QPdfDict dict;
                // If the clone has no /Resources, the original keeps its own.
                if (clone.GetDict().TryGetValue<QPdfDict>("/Resources", out dict))
                {
                    original.GetDict().ReplaceKey("/Resources", dict);
                }
            }
        }
        // Distinct ensures each shared image is blanked once, and only when no page reaches it.
        foreach (global::UglyToad.PdfPig.Core.IndirectReference reference in images.Select((System.ValueTuple<ContentFrame, int, global::UglyToad.PdfPig.Core.IndirectReference> i) => i.Item3).Distinct()
                                                                               .Where((global::UglyToad.PdfPig.Core.IndirectReference o) => !reachable.Values.Any((HashSet<global::UglyToad.PdfPig.Core.IndirectReference> d) => d.Contains(o))))
        {
            Blank(doc, (QPdfStream)doc.GetObject((int)reference.ObjectNumber, reference.Generation));
        }
        return null;
    }
    public static void Blanked(global::UglyToad.PdfPig.PdfDocument source, int page)
    {
        // An empty set means this page keeps no original alive.
        SetPage(GetState(source), page, new HashSet<global::UglyToad.PdfPig.Core.IndirectReference>());
    }
    private static void SetPage(DocumentState state, int page, HashSet<global::UglyToad.PdfPig.Core.IndirectReference> referenced)
    {
        // The override is always stored and also written into the cached map if one exists, so the
        // cache stays current.
        state.PageOverrides[page] = referenced;
        if (state.Reachable != null)
        {
            state.Reachable[page] = referenced;
        }
    }
    /// <summary>
    /// After the first success the cached map is returned. A failure returns null and caches
    /// nothing.
    /// </summary>
    private static Dictionary<int, HashSet<global::UglyToad.PdfPig.Core.IndirectReference>> BuildReachability(DocumentState state, global::UglyToad.PdfPig.PdfDocument source)
    {
        if (state.Reachable != null)
        {
            return state.Reachable;
        }
        Dictionary<int, HashSet<global::UglyToad.PdfPig.Core.IndirectReference>> reachable = new Dictionary<int, HashSet<global::UglyToad.PdfPig.Core.IndirectReference>>();
        for (int page = 1; page <= source.NumberOfPages; page++)
        {
            if (state.PageOverrides.TryGetValue(page, out HashSet<global::UglyToad.PdfPig.Core.IndirectReference> overridden))
            {
                reachable[page] = overridden;
                continue;
            }
            LetterMap map;
            try
            {
                map = source.GetPage<LetterMap>(page);
            }
            catch (System.Exception exception) when (!(exception is OutOfMemoryException) && !(exception is System.OperationCanceledException))
            {
                // Only a thrown exception marks the document. A map that carries an Error returns
                // null without setting ParseFailed.
                state.ParseFailed = true;
                return null;
            }
            if (map.Error != null)
            {
                return null;
            }
            // With nothing excluded, the set is every form and image XObject the page draws.
            reachable[page] = Referenced(map, new HashSet<ContentFrame>(), new HashSet<System.ValueTuple<ContentFrame, int>>());
        }
        return state.Reachable = reachable;
    }
    private static HashSet<global::UglyToad.PdfPig.Core.IndirectReference> Referenced(LetterMap map, HashSet<ContentFrame> excluded, HashSet<System.ValueTuple<ContentFrame, int>> replaced)
    {
        // Union of the form references of frames not excluded and the image references whose
        // (frame, op) isn't replaced. Entries without a reference are skipped, and duplicates
        // collapse.
        return map.Frames().Where((ContentFrame f) => ((f.Form.HasValue && !excluded.Contains(f)))).Select((ContentFrame f) => f.Form.Value).Concat(map.Images.Where((MappedImage i) => ((i.XObject.HasValue && !replaced.Contains(new System.ValueTuple<ContentFrame, int>(i.Frame, i.Op))))).Select((MappedImage i) => i.XObject.Value)).ToHashSet<global::UglyToad.PdfPig.Core.IndirectReference>();
    }
    internal static void Blank(QPdfDoc doc, QPdfStream image)
    {
        // Removes every key except /Type and /Subtype, then sets a single Flate-compressed byte
        // 255 as a 1×1, 8-bit DeviceGray image, which is one white pixel.
        QPdfDict dict = image.GetDict();
        foreach (string key in dict.GetKeys().Where((string k) => ((k != "/Type") && (k != "/Subtype"))))
        {
            dict.RemoveKey(key);
        }
        image.ReplaceRawData(PdfFilters.Encode(new byte[1] { 255 }, new string[] { "/FlateDecode" }), "/FlateDecode");
        dict.ReplaceKey("/Width", doc.CreateInteger(1L));
        dict.ReplaceKey("/Height", doc.CreateInteger(1L));
        dict.ReplaceKey("/ColorSpace", doc.CreateName("/DeviceGray"));
        dict.ReplaceKey("/BitsPerComponent", doc.CreateInteger(8L));
    }
    public static LetterMap Walk(global::UglyToad.PdfPig.PdfDocument source, int page)
    {
        DocumentState state = GetState(source);
        // Once any parse has failed, every walk of this document refuses, even for pages that
        // would parse.
        if (state.ParseFailed)
        {
            throw new RefusedException("letterMapMismatch", "an earlier page's parse failed");
        }
        try
        {
            LetterMap map;
            if ((map = source.GetPage<LetterMap>(page)).Error != null)
            {
                throw new RefusedException("letterMapMismatch", map.Error);
            }
            ContentFrame frame;
            // A frame for which OperatorSpans.Ends returns null fails the check, and the whole
            // page is refused.
            if ((frame = map.Frames().FirstOrDefault((ContentFrame f) => (OperatorSpans.Ends(f.Bytes, f.Ops) == null))) != null)
            {
                throw new RefusedException("letterMapMismatch", $"operator sequence differs in {frame}");
            }
            return map;
        }
        catch (System.Exception exception) when (!(exception is RefusedException) && !(exception is OutOfMemoryException) && !(exception is System.OperationCanceledException))
        {
            // RefusedException is excluded from this filter, so refusals for map.Error or operator
            // mismatches don't mark the document. Only unexpected exceptions do.
            state.ParseFailed = true;
            throw new RefusedException("letterMapMismatch", exception.GetType().Name + ": " + exception.Message);
        }
    }
}
