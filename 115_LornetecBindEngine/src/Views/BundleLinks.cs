using System.Text.Json;

using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The link side of a bundle: the internal links a released bundle's PDFs carry, and the
/// question of which of those links point outside the bundle. The ORDER can interleave
/// documents, and a page is built from ONE version of its document — so both the link
/// list and the trim decision are per-document, per-version, never per global page;
/// keying either by page number alone would mix one document's stamps with another
/// document's points. The checker and the release path both come through here, so the
/// two can never disagree about what a link is.
/// </summary>
internal static class BundleLinks
{
    /// <summary>
    /// One bundled version's internal links, each with the bundle entry its target resolves
    /// to, and the TARGET document's id. A link whose target document the bundle does not
    /// carry keeps its ORIGINAL target id, which is what makes the builder leave it
    /// unresolved — the trimmer's only trigger.
    /// </summary>
    public static IReadOnlyList<(LinkMark Mark, string TargetDocId)> Of(ViewMatter view, ViewBundle bundle, Entry entry)
    {
        // A null version only matches operations whose SourceVersion is also null, because
        // nullable ints compare equal when both are null.
        int? v = view.VersionOf(entry);

        // The view's operations for this entry's document and version.
        List<(LinkMark Mark, string TargetDocId)> marks = [];
        // The Page is not null test is what lets the later o.Page!.Value be read. Excluded
        // operations never become marks.
        marks.AddRange(view.Ops.Where(o => o.Kind == "link" && o.DocumentId == entry.DocumentId
                                           && o.SourceVersion == v && o.Page is not null
                                           && view.State(o) == OperationState.Included)
            .Select(o =>
            {
                // Ties keep the order of bundle.Entries, since OrderBy is stable. With no entry
                // for the target document at all, the raw document id is used.
                var rj = JsonSerializer.Deserialize<OperationPayloadsLink>(o.Payload!, BindJson.Options)!;

                // The bundle's OWN entry for the target document IS the resolution the
                // builder will make: a bundled target with pages is preferred, and anything
                // else keeps the ORIGINAL id — which the builder cannot resolve: unresolved,
                // and the only sanctioned trimmer trigger.
                string target = bundle.Entries.Where(e => e.DocumentId == rj.TargetDocumentId)
                                    .OrderBy(e => e.State == EntryState.Bundled && view.PagesOf(e).Count > 0 ? 0 : 1)
                                    .FirstOrDefault()?.Id ?? rj.TargetDocumentId;
                // A link payload carries one rect, so its one converted quad is taken.
                LinkMark mark = new(o.Page!.Value, BundleMarks.Quads([rj.Rect])[0], target);
                // The second element is always the payload's own target document id, whatever
                // entry id the mark resolved to.
                return (mark, rj.TargetDocumentId);
            }));
        return marks;
    }

    /// <summary>
    /// Link validation: every internal link a RELEASED bundle's own PDF carries whose
    /// target the bundle itself lacks — the release trims those. Per-document: a page
    /// belongs to the ONE built version of its document, so the link list, the trimmer's
    /// mark list AND the "unresolvable" question are all that document's current
    /// operations — never keyed by page number alone, or another bundled document's
    /// operations would trim OR retain this document's links.
    /// </summary>
    public static IEnumerable<(Entry Doc, int Page, string TargetDocId, string DocId)> Unresolved(ViewMatter view, ViewBundle bundle)
    {
        // Keys are ENTRY ids, and every page is resolved to its own entry (object
        // identity — no global page is ambiguous):
        List<(Entry Doc, HashSet<int> Pages)> docs = bundle.Entries.Where(e => e.State == EntryState.Bundled && view.Doc(e.DocumentId) is not null)
            .Select(e => (e, view.PagesOf(e).ToHashSet())).ToList();
        // Only entries with at least one page count as link targets, so a bundled entry with no
        // pages still leaves its links unresolved.
        HashSet<string> bundled = docs.Where(d => d.Pages.Count > 0)
            .Select(d => d.Doc.Id).ToHashSet(StringComparer.Ordinal);

        // A link on a page outside its own entry's page set is skipped. Pages never cross between
        // entries.
        foreach ((Entry Doc, HashSet<int> Pages) d in docs)
            foreach ((LinkMark Link, string TargetDocId) l in Of(view, bundle, d.Doc))
                if (d.Pages.Contains(l.Link.Page)
                    && l.Link.Unresolved(BundleLinks.SourceRedactionOf(view, bundle, d.Doc, l.Link.Page), bundled.Contains) is { } target)
                {
                    // Results are produced lazily, so the view is read during enumeration rather
                    // than when this is called.
                    yield return (d.Doc, l.Link.Page, l.TargetDocId, target);
                }
    }

    /// <summary>
    /// The SOURCE redaction effects covering one page of one bundled version, so the trim
    /// decision never disagrees with the released bytes about what was removed.
    /// </summary>
    private static SourceRedaction SourceRedactionOf(ViewMatter v, ViewBundle b, Entry d, int p)
    {
        int? ver = v.VersionOf(d);
        List<Quad> quads = [];
        bool page = false;
        // Only included marks for this document, version and page count, and only those whose
        // audience set applies to the bundle's audience.
        foreach ((Mark m, ViewOp o) op in v.LiveMarks())
            if (op.m.DocumentId == d.DocumentId && op.m.SourceVersion == ver && ViewMatter.PageOf(op.m, op.o) == p
                && v.State(op.o) == OperationState.Included && v.AppliesSet(b.AudienceId, v.MarkValues(op.m).Item1))
            {
                // A whole-page redaction only sets the flag. Its rects are not collected.
                if (op.o.Kind == "redactPage")
                    page = true;
                else if (op.o.Kind == "redactRects")
                    quads.AddRange(BundleMarks.Quads(v.RectsOf(op.m, op.o)));
            }

        // The middle list is always empty here.
        return new([.. quads], [], page);
    }
}
