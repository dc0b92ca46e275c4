/*
 * Wraps a PDF annotation dictionary. Every property reads its key on each access: /Subtype and
 * /Rect go through GetKey, while /AP, /NM and /P come back null when absent. FromHandle is the
 * only way to build one from outside, and it checks /Type when that key is present.
 */
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.Qpdf.Models;

public sealed class QPdfAnnotationDict : IQPdfAnnotationDict
{
    /// <inheritdoc />
    public QPdfName Subtype => _dict.GetKey<QPdfName>("/Subtype");

    /// <inheritdoc />
    public QPdfRect Rect => QPdfRect.FromArray(_dict.GetKey<QPdfArray>("/Rect"));

    /// <inheritdoc />
    public QPdfAppearanceDict? AppearanceDictionary =>
        _dict.TryGetValue<QPdfDict>("/AP", out var apDict)
            ? new QPdfAppearanceDict(apDict)
            : null;

    /// <inheritdoc />
    public QPdfString? Name => _dict.TryGetValue<QPdfString>("/NM", out var nm) ? nm : null;

    private QPdfAnnotationDict(QPdfDict dict)
    {
        _dict = dict;
    }

    /// <summary>
    /// /Type may be missing; when present, anything other than /Annot fails the assertion.
    /// </summary>
    public static QPdfAnnotationDict FromHandle(QPdfDict annotDict)
    {
        if (annotDict.TryGetValue<QPdfName>("/Type", out var typeFld))
            Assert.That(typeFld.Value == "/Annot", "AnnotationDictionary /Type field must be /Annot");

        return new QPdfAnnotationDict(annotDict);
    }

    public QPdfDict GetHandle() => _dict;

    private readonly QPdfDict _dict;

    /// <inheritdoc />
    public QPdfPage? Page => _dict.TryGetValue<QPdfDict>("/P", out var p) ? new QPdfPage(p) : null;
}
