/*
 * Wraps a single page dictionary. It reads page properties, some of them inherited through the
 * page tree, and edits the page's resources and content. The box, rotation and resource getters
 * look up inherited values, while the writable-resource helpers ensure a dictionary placed on the
 * page itself. Text drawing first finds or adds a standard Type1 font resource and then appends a
 * content stream that uses its name. AppendContent is the one route for new content, from text
 * here and from the overlay builder. It turns /Contents into an array and may bracket the earlier
 * segments with save/restore streams from the context.
 */
using Lornetec.PDF.Qpdf.Overlay;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Geometry;

namespace Lornetec.PDF.Qpdf.Models;

public sealed partial class QPdfPage
{
    private readonly QPdfDict Dict;
    /// <summary>
    /// Built on first access of OverlayGeometry and kept for the lifetime of this instance.
    /// </summary>
    private PdfOverlayGeometry? OverlayCache;

    private QPdfContext Ctx => Dict.Context;

    internal QPdfPage(QPdfDict pageDict) => this.Dict = pageDict;

    public QPdfDict GetHandle() => Dict;

    public bool HasKey(string key) => Dict.HasKey(key);

    public QPdfRect MediaBox => QPdfRect.FromArray(Dict.GetInheritedOrDefault<QPdfArray>("/MediaBox").AssertNotNull());
    public QPdfRect CropBox => Dict.GetInheritedOrDefault<QPdfArray>("/CropBox") is { } c ? QPdfRect.FromArray(c) : MediaBox;
    /// <summary>
    /// Intersects the crop box with the media box. If they do not overlap, the media box is used
    /// whole.
    /// </summary>
    public Rect<double> VisibleBox
    {
        get
        {
            var media = (Rect<double>)MediaBox;
            return ((Rect<double>)CropBox).Intersect(media) ?? media;
        }
    }
    public int Rotate => Dict.GetInheritedOrDefault<QPdfInteger>("/Rotate")?.Value ?? 0;
    public QPdfDict Resources => Dict.GetInheritedOrDefault<QPdfDict>("/Resources").AssertNotNull();

    public QPdfArray? Annots => Dict.GetValueOrDefault<QPdfArray>("/Annots");
    /// <summary>
    /// Throws when /Contents is something other than a stream, an array or null. This also applies
    /// to AppendContent, which reads it.
    /// </summary>
    public QPdfObject? Contents
    {
        get
        {
            var c = Dict.GetKey("/Contents");
            return c is QPdfStream or QPdfArray ? c : c is QPdfNull ? null : throw new InvalidOperationException("Page content stream is malformed");
        }
    }

    public void RemoveAnnotsArray() => Dict.RemoveKey("/Annots");

    /// <summary>
    /// Lazily yields one embedded-file stream id per file-attachment annotation. /F is preferred
    /// over /UF, and annotations without /FS or /EF, or that are not dictionaries, are skipped.
    /// </summary>
    public IEnumerable<QPdfObjectId> FileAttachmentStreamIds()
    {
        if (Annots is not { } annots)
        {
            yield break;
        }

        foreach (var item in annots.Items)
        {
            if (item is not QPdfDict a)
            {
                continue;
            }
            if (a.TryGetValue<QPdfName>("/Subtype", out var st) && st.Value == "/FileAttachment" &&
                a.TryGetValue<QPdfDict>("/FS", out var fs) && fs.TryGetValue<QPdfDict>("/EF", out var ef))
            {
                if ((ef.TryGetValue<QPdfStream>("/F", out var file) || ef.TryGetValue<QPdfStream>("/UF", out file)))
                {
                    yield return file.GetId();
                }
            }
        }
    }

    /// <summary>
    /// May return an inherited dictionary shared with other pages, so writes to it reach those
    /// pages too. A new empty dictionary is set on the page only when nothing is inherited.
    /// </summary>
    internal QPdfDict GetOrCreateEffectiveResources()
    {
        var existing = Dict.GetInheritedOrDefault<QPdfDict>("/Resources");
        if (existing != null)
        {
            return existing;
        }

        var dict = Ctx.CreateDict();
        Dict.ReplaceKey("/Resources", dict);
        return dict;
    }

    /// <summary>
    /// Unlike GetOrCreateEffectiveResources, an inherited dictionary is cloned onto the page before
    /// it is returned. Later edits then go to the page's own /Resources.
    /// </summary>
    public QPdfDict GetOrCreateWritableResourceDictionary()
    {
        if (Dict.TryGetValue<QPdfDict>("/Resources", out var resources))
        {
            return resources;
        }

        var inherited = Dict.GetInheritedOrDefault<QPdfDict>("/Resources");
        if (inherited != null)
        {
            var localCopy = inherited.Clone();
            Dict.ReplaceKey("/Resources", localCopy);
            return localCopy;
        }

        var dict = Ctx.CreateDict();
        Dict.ReplaceKey("/Resources", dict);
        return dict;
    }

    /// <summary>
    /// An existing /XObject dictionary is cloned and stored back under the same key, so the
    /// returned dictionary is the one the resources now hold.
    /// </summary>
    public QPdfDict GetOrCreateWritableXObjectDict()
    {
        var resources = GetOrCreateWritableResourceDictionary();
        if (!resources.TryGetValue<QPdfDict>("/XObject", out var xobj))
        {
            var newXobj = Ctx.CreateDict();
            resources.ReplaceKey("/XObject", newXobj);
            return newXobj;
        }

        var copy = xobj.Clone();
        resources.ReplaceKey("/XObject", copy);
        return copy;
    }

    public QPdfPage DrawText(QPdfStandardFont font, double size, double x, double y, string text)
    {
        string fontName = EnsureFontResource(font);
        AppendContent(PdfContentText.ShowText(fontName, size, x, y, text));
        return this;
    }

    public QPdfPage DrawOutlinedText(QPdfStandardFont font, double size, TextMatrix matrix, string text, double strokeWidth)
    {
        string fontName = EnsureFontResource(font);
        AppendContent(PdfContentText.OutlinedText(fontName, size, strokeWidth, matrix, text));
        return this;
    }

    public PdfOverlayGeometry OverlayGeometry => OverlayCache ??= PdfOverlayGeometry.ForPage(this);

    /// <summary>
    /// Reuses a font entry only when it is Type1 with WinAnsiEncoding and has the same base font.
    /// Otherwise it adds /DftF0, /DftF1 and so on with exactly those attributes.
    /// </summary>
    private string EnsureFontResource(QPdfStandardFont font)
    {
        string baseName = font.BaseFontName();
        var resources = GetOrCreateWritableResourceDictionary();

        if (resources.TryGetValue<QPdfDict>("/Font", out var fonts))
        {
            foreach (var key in fonts.GetKeys())
            {
                if (!fonts.TryGetValue(key, out var fObj) || fObj is not QPdfDict fd)
                {
                    continue;
                }
                if (IsCanonicalStandardFont(fd) && fd.TryGetValue<QPdfName>("/BaseFont", out var rn) && rn.Value == baseName)
                {
                    return key;
                }
            }
        }

        var fontsDict = GetOrCreateResourceSubDict("/Font");
        string newKey = UniqueResourceName(fontsDict, "/DftF");
        var baseFont = Ctx.CreateDict();
        baseFont.ReplaceKey("/Type", Ctx.CreateName("/Font"));
        baseFont.ReplaceKey("/Subtype", Ctx.CreateName("/Type1"));
        baseFont.ReplaceKey("/BaseFont", Ctx.CreateName(baseName));
        baseFont.ReplaceKey("/Encoding", Ctx.CreateName("/WinAnsiEncoding"));
        fontsDict.ReplaceKey(newKey, baseFont);
        return newKey;
    }

    /// <summary>
    /// Both /Subtype and /Encoding must be names. An encoding given as a dictionary does not
    /// qualify.
    /// </summary>
    private static bool IsCanonicalStandardFont(QPdfDict dict)
    {
        if (dict.TryGetValue("/Subtype", out var st) && st is QPdfName s &&
            s.Value == "/Type1" &&
            dict.TryGetValue("/Encoding", out var enc) && enc is QPdfName e &&
            e.Value == "/WinAnsiEncoding")
        {
            return true;
        }
        return false;
    }

    private QPdfDict GetOrCreateResourceSubDict(string key)
    {
        var resources = GetOrCreateWritableResourceDictionary();
        if (resources.TryGetValue<QPdfDict>(key, out var existing))
        {
            return existing;
        }
        existing = Ctx.CreateDict();
        resources.ReplaceKey(key, existing);
        return existing;
    }

    private static string UniqueResourceName(QPdfDict dict, string startsWith)
    {
        var keys = dict.GetKeys();
        int n = 0;
        while (keys.Contains($"{startsWith}{n}"))
        {
            n++;
        }
        return $"{startsWith}{n}";
    }

    /// <summary>
    /// With no existing segments, the new stream replaces /Contents outright. Otherwise an array is
    /// built in order: optional save stream, old segments, optional restore stream, then the new
    /// stream.
    /// </summary>
    public void AppendContent(string extraContent)
    {
        var newStream = Ctx.CreateAsciiContentStream(extraContent, true);
        var existing = GetExistingContentSegments();
        if (existing.Count == 0)
        {
            Dict.ReplaceKey("/Contents", newStream);
            return;
        }

        var arr = Ctx.CreateArray();
        // When TryMarkContentGuarded returns true for this page's id, the earlier segments are
        // bracketed by the context's save-state and restore-state streams. When it returns false,
        // they are copied as they are.
        if (Ctx.TryMarkContentGuarded(Dict.GetId()))
        {
            arr.Add(Ctx.SaveStateStream());
            foreach (var segment in existing)
            {
                arr.Add(segment);
            }
            arr.Add(Ctx.RestoreStateStream());
        }
        else
        {
            foreach (var segment in existing)
            {
                arr.Add(segment);
            }
        }
        arr.Add(newStream);
        Dict.ReplaceKey("/Contents", arr);
    }

    /// <summary>
    /// Array items that are not streams are dropped, so they do not appear in the array
    /// AppendContent rebuilds.
    /// </summary>
    private IReadOnlyList<QPdfStream> GetExistingContentSegments() => Contents switch
    {
        QPdfStream stream => [stream],
        QPdfArray arr => [.. arr.Items.OfType<QPdfStream>()],
        _ => [],
    };
}
