/*
 * Flattens an annotation by painting its normal appearance stream straight onto the page. The
 * stream first receives the AcroForm default resources, then is registered under a fresh name in
 * the page's XObject dictionary and drawn by a content fragment appended to the page. The
 * placement maps the stream's /BBox onto the annotation /Rect and, when a /Matrix is present, also
 * applies that matrix's inverse. When there is no normal appearance stream, it returns false
 * before changing anything.
 */
using System.Globalization;
using System.Text;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf.AcroForms;

internal static class AnnotationAppearanceStreamFlattener
{
    public static bool Flatten (QPdfDoc doc, QPdfPage page, IQPdfAnnotationDict annot)
    {
        if (annot.AppearanceDictionary?.NormalAppearance is not QPdfStream stream)
            return false;

        MergeInheritedResources (stream, doc);

        var pageXObjects = page.GetOrCreateWritableXObjectDict();
        var xobjName = AllocateName (pageXObjects);
        pageXObjects.ReplaceKey (xobjName, stream);

        var rect = annot.Rect;
        var (containHome, invFormMatrix) = ComputeFormCoverage (stream, rect);

        var content = BuildPlacement (xobjName, containHome, invFormMatrix);
        page.AppendContent (content);
        return true;
    }

    private static void MergeInheritedResources (QPdfStream stream, QPdfDoc doc)
    {
        var streamDict = stream.GetDict();
        var streamRes = streamDict.GetValueOrDefault<QPdfDict> ("/Resources");
        var fallback = doc.AcroForm?.DefaultResources;

        // Without its own /Resources, the stream takes the default resources as its dictionary;
        // otherwise the defaults are merged into the existing one.
        if (streamRes == null)
        {
            if (fallback != null)
                streamDict.ReplaceKey ("/Resources", fallback);
        }
        else if (fallback != null)
            streamRes.MergeWith (fallback);
    }

    // /Xf0, /Xf1, ... deterministic, starting at low indices.
    private static string AllocateName (QPdfDict pageXObjects)
    {
        var existing = new HashSet<string> (pageXObjects.GetKeys());
        // Returns the first unused index, so existing keys /Xf0 and /Xf2 yield /Xf1.
        for (var i = 0; i < int.MaxValue; i++)
        {
            var candidate = "/Xf" + i.ToString (CultureInfo.InvariantCulture);
            if (!existing.Contains (candidate))
                return candidate;
        }

        throw new InvalidOperationException ("Unable to allocate an XObject name.");
    }

    // Derived from /Rect and /BBox.
    private static (AffineTransform, AffineTransform?) ComputeFormCoverage (QPdfStream stream, QPdfRect rect)
    {
        var streamDict = stream.GetDict();
        if (!streamDict.TryGetValue ("/BBox", out QPdfArray? bboxArr))
            throw new InvalidOperationException ("Resource Dict has no /BBox");

        var bbox = QPdfRect.FromArray (bboxArr);
        // The 1e-9 floor keeps a zero-width or zero-height /BBox from dividing by zero.
        var bboxW = Math.Max (1e-9, bbox.Urx - bbox.Llx);
        var bboxH = Math.Max (1e-9, bbox.Ury - bbox.Lly);
        var targetW = rect.Urx - rect.Llx;
        var targetH = rect.Ury - rect.Lly;
        var sx = targetW / bboxW;
        var sy = targetH / bboxH;
        // Example: a /BBox of [0 0 100 50] and a /Rect of [200 300 300 325] give sx=1, sy=0.5,
        // tx=200 and ty=300.
        var tx = rect.Llx - bbox.Llx * sx;
        var ty = rect.Lly - bbox.Lly * sy;

        var containHome = new AffineTransform ((float)sx, 0, 0, (float)sy, (float)tx, (float)ty);

        // A missing /Matrix, or one with fewer than six entries, leaves only the /BBox-to-/Rect
        // mapping.
        if (!streamDict.TryGetValue ("/Matrix", out QPdfArray? matrixArr) || matrixArr.Length < 6)
            return (containHome, null);

        var a = ((float)matrixArr[0].ReadNumber());
        var b = ((float)matrixArr[1].ReadNumber());
        var c = ((float)matrixArr[2].ReadNumber());
        var d = ((float)matrixArr[3].ReadNumber());
        var e = ((float)matrixArr[4].ReadNumber());
        var f = ((float)matrixArr[5].ReadNumber());

        // Painting a form XObject applies its /Matrix, so this inverse cancels it and the
        // /BBox-to-/Rect mapping alone decides placement.
        var invFormMatrix = new AffineTransform (a, b, c, d, e, f).Inverse;

        return (containHome, invFormMatrix);
    }

    private static string BuildPlacement (string xobjName, AffineTransform containHome, AffineTransform? invFormMatrix)
    {
        var sb = new StringBuilder();
        // The q/Q pair keeps these cm changes from affecting later page content.
        sb.AppendLine ("q");
        AppendMatrix (sb, containHome);
        if (invFormMatrix != null)
            AppendMatrix (sb, invFormMatrix);
        sb.Append (xobjName).AppendLine (" Do");
        sb.AppendLine ("Q");
        return sb.ToString();
    }

    /// <summary>
    /// Invariant culture makes decimals print with a period, as PDF syntax requires.
    /// </summary>
    private static void AppendMatrix (StringBuilder sb, AffineTransform m)
        => sb.AppendFormat (CultureInfo.InvariantCulture,
                            "{0} {1} {2} {3} {4} {5} cm\n",
                            m.M11, m.M21, m.M12, m.M22, m.OffsetX, m.OffsetY);
}
