using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Removes alternate-text strings (<c>/Alt</c>, <c>/ActualText</c>, expansion <c>/E</c>) from the structure elements
/// that own removed marked content. Those strings carry the document's text outside any content stream.
/// </summary>
/// <remarks>
/// An element owns removed content when its subtree reaches it on the edited page. That page is the one named by an
/// MCR's or OBJR's own <c>/Pg</c>, or else by the nearest element that sets <c>/Pg</c>.
/// </remarks>
internal static class StructTreeText
{
    /// <summary>
    /// Only elements that held at least one of these keys are counted in Stripped; all three are
    /// removed together.
    /// </summary>
    static readonly string[] Keys = { "/Alt", "/ActualText", "/E" };

    /// <summary>Strips alternates from elements that own the removed content of <paramref name="page"/>
    /// (<paramref name="touched"/> identifies that content: MCIDs, or the whole page).</summary>
    public static int Strip(QPdfDoc doc, QPdfDict page, Func<int, bool> touched) => Run(doc, page, false, kid => kid switch
    {
        QPdfInteger mcid => touched(mcid.Value),
        QPdfDict mcr when mcr.GetValueOrDefault<QPdfName>("/Type")?.Value == "/MCR" =>
            mcr.GetValueOrDefault<QPdfInteger>("/MCID") is { } mcid && touched(mcid.Value),
        _ => false,
    });

    /// <summary>
    /// Strips alternates from every element on <paramref name="page"/>: one whose OWN <c>/Pg</c> is the page, or
    /// one that references content of the page. Used for whole-page removal.
    /// </summary>
    public static int StripPage(QPdfDoc doc, QPdfDict page) => Run(doc, page, true, _ => true);

    static int Run(QPdfDoc doc, QPdfDict page, bool pageScoped, Func<QPdfObject, bool> touched)
    {
        if (doc.Root.GetValueOrDefault<QPdfDict>("/StructTreeRoot") is not { } root)
            return 0;
        var state = new State { PageTextGone = pageScoped, PageId = page.GetId(), Seen = [], Stripped = 0 };
        Strip(root, null, ref state, touched);
        return state.Stripped;
    }

    /// <summary>Whether the element or any descendant owns removed text; strips on the way back up.</summary>
    static bool Strip(QPdfObject node, QPdfObjectId? inheritedPage, ref State state, Func<QPdfObject, bool> touched)
    {
        if (node is not QPdfDict d || d.IsIndirect() && !state.Seen.Add(d.GetId()))
            return false; // kid references arrived by value carry no object number and cannot cycle
        var scoped = false;
        if (d.GetValueOrDefault<QPdfDict>("/Pg") is { } pg)
        {
            // An element's own /Pg replaces the inherited page for itself and its descendants. In
            // page-scoped mode, naming the page makes the element owning even with no matching
            // kids.
            inheritedPage = pg.GetId();
            scoped = state.PageTextGone && inheritedPage == state.PageId;
        }

        // /K is a single kid, an array of kids, or absent
        List<QPdfObject> kids = d.GetValueOrDefault<QPdfObject>("/K") switch
        {
            QPdfArray kidArray => [.. kidArray.Items],
            { } one => [one],
            _ => [],
        };

        var owns = scoped;

        // Uses |= rather than || so that every kid is still visited once ownership is known. A
        // short-circuit would leave later subtrees unstripped.
        foreach (var kid in kids)
            owns |= kid switch
            {
                QPdfInteger mcid => inheritedPage == state.PageId && touched(mcid), // MCID
                QPdfDict mcr when mcr.GetValueOrDefault<QPdfName>("/Type")?.Value is "/MCR" or "/OBJR" =>
                    ((mcr.GetValueOrDefault<QPdfDict>("/Pg")?.GetId() ?? inheritedPage) == state.PageId) && touched(kid),
                _ => Strip(kid, inheritedPage, ref state, touched),
            };

        if (owns && Keys.Any(d.HasKey))
        {
            foreach (var key in Keys)
                d.RemoveKey(key);
            state.Stripped++;
        }

        // An element whose subtree owns removed content owns it too, so ancestors strip their
        // alternates as the recursion unwinds.
        return owns;
    }

    /// <summary>
    /// Passed by ref so that Stripped, counted deep in the recursion, reaches Run. Seen is one set
    /// shared by the whole walk.
    /// </summary>
    struct State
    {
        public bool PageTextGone;
        public QPdfObjectId PageId;
        public HashSet<QPdfObjectId> Seen;
        public int Stripped;
    }
}
