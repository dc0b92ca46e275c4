using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Removes a page entirely: the page's own content is replaced with an empty stream, and its annotations, resources,
/// thumbnail, piece info and metadata are dropped. Alternate text of structure elements on the page is stripped.
/// </summary>
internal static class WholePage
{
    // Page entries that carry a rendering or the text of the page outside its content stream.
    static readonly string[] PageMetadataKeys = ["/Thumb", "/PieceInfo", "/Metadata"];

    /// <summary>
    /// Blanks the page, or reports it unsafe when another page shares its resources and the resources that page
    /// uses cannot be established.
    /// </summary>
    public static PageOutcome Blank(PageEditContext context, List<RemovedItem> removed)
    {
        var doc = context.Doc;
        var page = context.Page.GetHandle();
        var number = context.Redaction.Page;

        // The page's own or inherited /Resources; everything they reach goes with the page.
        var resources = page.GetInheritedOrDefault<QPdfDict>("/Resources");
        var reach = resources is null ? new HashSet<QPdfObjectId>() : RewriteBackstop.Reach([resources]);
        var retained = resources is null
            ? new HashSet<QPdfObjectId>()
            : SiblingScopeReferences(doc, context.Page, resources);
        var wholePages = context.Plan.Pages.Where(p => p.WholePage).Select(p => p.Page).ToHashSet();

        // The check runs before the page is emptied, so a refused page keeps its content and
        // resources. With no indirect objects reached, there is nothing another page can share.
        if (reach.Count > 0 && UnresolvableOtherPageForm(doc, number, reach, wholePages) is { } reason)
            return new PageOutcome.Unsafe(number, reason, "whole page");

        RewriteBackstop.For(doc).Blanked(number, reach, retained);
        removed.AddRange(Annotations.RemovePage(context.Doc, context.Redaction.Page));
        // The page gets an empty dictionary of its own rather than no key, because without
        // /Resources it would inherit an ancestor's scope again.
        page.ReplaceKey("/Resources", doc.CreateDict());
        context.Page.SetContents(doc.CreateStream([]));
        foreach (var key in PageMetadataKeys)
            page.RemoveKey(key);

        var stripped = StructTreeText.StripPage(doc, page);
        if (stripped > 0)
            removed.Add(new RemovedItem(number, RemovedKind.AlternateText, $"{stripped} structure elements"));
        removed.Add(new RemovedItem(number, RemovedKind.Text, "whole page"));

        // The letter maps of the emptied page no longer describe its content.
        LetterMaps.Blanked(context.Source, context.Redaction.Page);

        // Nothing was rewritten in place, so the stats stay at their defaults.
        return new PageOutcome.Rewritten(number, default(RewriteStats));
    }

    /// <summary>
    /// Gives every other page that shares the blanked page's resources its own, then detaches the shared scope from
    /// the ancestor the blanked page inherited it from. Returns why the page is unsafe to blank, or null.
    /// </summary>
    static string? UnresolvableOtherPageForm(QPdfDoc doc, int blankedPage, HashSet<QPdfObjectId> facts, HashSet<int> wholePages)
    {
        // Page numbers are 1-based and list indices are 0-based, so blanked page 3 is index 2.
        List<QPdfPage> pages = [.. doc.EnumeratePages()];
        for (var number = 0; number < pages.Count; number++)
        {
            if (number == blankedPage - 1)
                continue;

            QPdfDict? other = pages[number].GetHandle().GetInheritedOrDefault<QPdfDict>("/Resources");
            if (other is null || !RewriteBackstop.Reach([other]).Overlaps(facts))
                continue;

            // A page that is removed whole as well only needs the shared scope pinned on itself.
            if (wholePages.Contains(number + 1))
            {
                // The ancestor's /Resources is removed below. An own reference keeps this page's
                // scope alive until it is blanked in turn.
                pages[number].GetHandle().ReplaceKey("/Resources", other);
                continue;
            }

            // The page keeps a copy of only the resources its content and its resource-less appearances use.
            try
            {
                // Appearance streams without their own /Resources draw on the page's, so their
                // names count as used. Content that cannot be parsed leaves the needed set
                // unknown, and the page is reported unsafe.
                var use = new ResourceUse(doc, pruneForms: true);
                var used = ResourceUse.Names(ContentLexer.Parse(PageContent.Read(pages[number])))
                    .Concat(from annots in pages[number].Annots?.Items.OfType<QPdfDict>() ?? []
                            from ap in OptionalContent.Appearances(annots)
                            where !ap.GetDict().HasKey("/Resources")
                            from name in ResourceUse.Names(ContentLexer.Parse(ap.GetData()))
                            select name);

                HashSet<ValueTuple<string, string>> expanded = [];
                pages[number].GetHandle().ReplaceKey("/Resources", use.Copy(other, use.Use(other, used, expanded)));
            }
            catch (Exception exception) when (exception is ContentSyntaxException or InvalidOperationException)
            {
                return "formReachabilityUnknown";
            }
        }

        var containing = pages[blankedPage - 1].GetHandle();
        // Walks up to the node holding the /Resources the page inherits. The cap of 64 stops a
        // cyclic /Parent chain.
        for (var depth = 0;
             !containing.HasKey("/Resources") && depth < 64 && containing.GetValueOrDefault<QPdfDict>("/Parent") is { } parent;
             depth++)
            containing = parent;

        // Only an inherited scope is detached; the page's own key is replaced when the page is
        // blanked.
        if (containing.GetId() != pages[blankedPage - 1].GetHandle().GetId())
            containing.RemoveKey("/Resources");

        return null;
    }

    static HashSet<QPdfObjectId> SiblingScopeReferences(QPdfDoc doc, QPdfPage page, QPdfDict resources)
    {
        ResourceUse use = new(doc, pruneForms: false);

        try
        {
            use.Use(resources, ResourceUse.Names(ContentLexer.Parse(PageContent.Read(page))), []);
            return use.ImageGlyphProcs;
        }
        catch (Exception exception) when (exception is ContentSyntaxException or InvalidOperationException)
        {
            // Unreadable content: every Type 3 glyph procedure the resources reach is kept.
            HashSet<QPdfObjectId> retained = [];
            // Every Type 3 font reached keeps all of its stream glyph procedures, because which
            // ones are used cannot be read.
            foreach (var referenced in RewriteBackstop.Reach([resources]))
                if (doc.GetObject(referenced.Id, referenced.Generation) is QPdfDict font
                    && font.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Type3"
                    && font.GetValueOrDefault<QPdfDict>("/CharProcs") is { } procs)
                    retained.UnionWith(procs.GetKeys().Select(procs.GetKey).OfType<QPdfStream>().Select(proc => proc.GetId()));

            return retained;
        }
    }
}
