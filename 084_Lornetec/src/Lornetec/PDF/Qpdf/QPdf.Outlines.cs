/*
 * Keeps a flat, top-level list of bookmark entries in the /Outlines dictionary of a PDF's catalog.
 * A cached state record holds the outline root, the last entry and the entry count. Count and Add
 * load it lazily by walking the /First and /Next chain. Add then keeps it current, so later
 * appends don't walk the chain again. ClearAll removes the key and caches an empty state, so the
 * next Add builds a fresh root.
 */
using System;

namespace Lornetec.PDF.Qpdf;

public sealed class QPdfOutlines
{
    private readonly QPdfDoc doc;
    private QPdfOutlinesState? state;

    internal QPdfOutlines(QPdfDoc doc)
    {
        this.doc = doc;
    }
    
    public void ClearAll()
    {
        // Remove the Outlines key altogether
        var root = doc.Root;
        if (state?.OutlineRoot is not null || root.HasKey("/Outlines"))
        {
            root.RemoveKey("/Outlines");
        }
        // Caching Empty instead of null lets Count return 0 without reading the document again,
        // and makes GetValidState create a new root on the next Add.
        state = QPdfOutlinesState.Empty;
    }

    public int Count
    {
        get
        {
            var state = this.state ?? (this.state = QPdfOutlinesState.Get(doc));
            return state.Count;
        }
    }

    public void SetOpenByDefault()
    {
        // Set PageMode in document catalog to UseOutlines per PDF spec.
        var catalog = doc.Root;
        catalog.ReplaceKey("/PageMode", doc.CreateName("/UseOutlines"));
    }

    public void Add(int pageIndex, double left, double top, string title)
    {
        var pages = doc.GetPages();
        if (pageIndex < 0 || pageIndex >= pages.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(pageIndex));
        }

        var (outlineRoot, lastItem, count) = GetValidState();

        var page = pages[pageIndex];
        // The destination is [page /XYZ left top null]; a null zoom leaves the viewer's zoom
        // unchanged.
        var dest = doc.CreateArray();
        dest.Add(page);
        dest.Add(doc.CreateName("/XYZ"));
        dest.Add(doc.CreateReal(left));
        dest.Add(doc.CreateReal(top));
        dest.Add(doc.Null());

        var dict = doc.CreateDict(indirect: true);
        dict.ReplaceKey("/Title", title);
        dict.ReplaceKey("/Parent", outlineRoot!);
        dict.ReplaceKey("/Dest", dest);

        // The first entry becomes /First; later ones are linked both ways to the previous last
        // entry. For example, with two entries, a third gets /Prev set to the second, and the
        // second gets /Next set to the third.
        if (count == 0)
        {
            outlineRoot!.ReplaceKey("/First", dict);
        }
        else
        {
            dict.ReplaceKey("/Prev", lastItem!);
            lastItem!.ReplaceKey("/Next", dict);
        }

        outlineRoot?.ReplaceKey("/Last", dict);

        this.state = new(outlineRoot, dict, count + 1);
        // /Count is rewritten on each Add as the plain positive number of entries.
        this.state.OutlineRoot!.ReplaceKey("/Count", doc.CreateInteger(this.state.Count));
    }

    private QPdfOutlinesState GetValidState()
    {
        if (state is null)
        {
            state = QPdfOutlinesState.Get(doc);
        }
        
        if (state.OutlineRoot is not null)
        {
            return state;
        }

        var root = doc.CreateDict(indirect: true);
        var value = doc.CreateName("/Outlines");
        root.ReplaceKey("/Type", value);
        doc.Root.ReplaceKey("/Outlines", root);

        // The new root is cached with a count of zero, so the next Add writes /First.
        return state = new(root, null, 0);
    }

    private record QPdfOutlinesState
    {
        public QPdfOutlinesState(QPdfDict? outlineRoot, QPdfDict? lastItem, int count)
        {
            OutlineRoot = outlineRoot;
            LastItem = lastItem;
            Count = count;
        }

        public static QPdfOutlinesState Empty => new(null, null, 0);

        public static QPdfOutlinesState Get(QPdfDoc doc)
        {
            if (!doc.Root.TryGetValue("/Outlines", out QPdfDict? outlineRoot))
            {
                return Empty;
            }

            var (last, count) = GetLastChild(outlineRoot!);
            return new(outlineRoot, last, count);
        }

        private static (QPdfDict? last, int count) GetLastChild(QPdfDict outline)
        {
            QPdfDict? last = null;
            var count = 0;
            // An /Outlines dictionary without /First counts as empty, with no last entry.
            if (!outline.TryGetValue("/First", out QPdfDict? child))
            {
                return (last, count);
            }

            // The walk follows /Next until an entry lacks one, so it counts only top-level entries
            // and never their nested children.
            do
            {
                count++;
                last = child;
            }
            while (child!.TryGetValue("/Next", out child));

            return (last, count);
        }

        public QPdfDict? OutlineRoot { get; init; } 

        public QPdfDict? LastItem { get; init; }

        public int Count { get; init; }

        /// <summary>
        /// Lets Add and GetValidState callers unpack the state as a tuple.
        /// </summary>
        public void Deconstruct(out QPdfDict? outlineRoot, out QPdfDict? lastItem, out int count)
        {
            outlineRoot = OutlineRoot;
            lastItem = LastItem;
            count = Count;
        }
    }
}
