/*
 * Flattens a widget annotation by drawing its normal appearance stream as a Form XObject on the
 * page. The AcroForm default resources are merged into the appearance stream first. The stream is
 * then registered under a fresh /XfN name in the page's XObject resources, and a q ... Do Q block
 * is appended to the page content. The cm operators in that block map the form's bounding box onto
 * the annotation rectangle and cancel the form's own /Matrix.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Sweeper.Engine.Utils;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf.AcroForms;

/// <summary>
/// Flattens a widget's appearance stream into the page content so the annotation
/// is removed from the AcroForm on save.
/// </summary>
internal static class AnnotationAppearanceStreamFlattener
{
    public static bool Flatten(
        QPdfDoc doc,
        QPdfPage page,
        IQPdfAnnotationDict annot)
    {
        // A normal appearance given as a dictionary of states, or missing, is not a stream and
        // cannot be painted directly.
        if (annot.AppearanceDictionary?.NormalAppearance is not QPdfStream ap)
            return false;

        // Merge to deal with inheritance
        EnsureFormResources(ap, doc);

        // Copy the Form XObject into page resources with an unused name.
        var resources = page.GetOrCreateWritableXObjectDict();
        var key = AllocateXObjectName(resources);
        resources.ReplaceKey(key, ap);

        var rect = annot.Rect;

        var (matrixToAnnotRect, inverseFormMatrix)
            = CalcTransformations(ap, rect);

        var paint = BuildFormXObjectPaint(key, matrixToAnnotRect, inverseFormMatrix);
        page.AppendContent(paint);

        return true;


        static void EnsureFormResources(QPdfStream ap, QPdfDoc doc)
        {
            // Ensure the form resources include the AcroForm default resources,
            // so the widget has access to fonts in DR plus its own Resources.
            var formDict = ap.GetDict();
            var resources = formDict.GetValueOrDefault<QPdfDict>("/Resources");
            var acroDr = doc.AcroForm?.DefaultResources;
            // Existing form resources absorb the default resources, and a form with none uses the
            // default resources dictionary itself.
            if (resources is not null)
            {
                if (acroDr is not null)
                    resources.MergeWith(acroDr);
            }
            else if (acroDr is not null)
            {
                formDict.ReplaceKey("/Resources", acroDr);
            }
        }

        static string AllocateXObjectName(QPdfDict resources)
        {
            // Takes the first /XfN that is not already a key; with /Xf0 and /Xf1 present it
            // returns /Xf2.
            var existing = new HashSet<string>(resources.GetKeys());
            for (var i = 0; i < int.MaxValue; i++)
            {
                var name = "/Xf" + i.ToString(CultureInfo.InvariantCulture);
                if (!existing.Contains(name))
                    return name;
            }

            throw new InvalidOperationException("Unable to allocate an XObject name.");
        }

        static (AffineTransform, AffineTransform?) CalcTransformations(
            QPdfStream ap,
            QPdfRect annotRect)
        {
            // Compute matrix from BBox -> Rect, and invert Matrix afterward.
            var dict = ap.GetDict();
            if (!dict.TryGetValue("/BBox", out QPdfArray bboxArr))
                throw new InvalidOperationException("Resource Dict has no /BBox");

            var bbox = QPdfRect.FromArray(bboxArr);

            // The 1e-9 floor keeps a zero-width or zero-height box from dividing by zero.
            var bboxW = Math.Max(1e-9, bbox.Urx - bbox.Llx);
            var bboxH = Math.Max(1e-9, bbox.Ury - bbox.Lly);
            var targetW = annotRect.Urx - annotRect.Llx;
            var targetH = annotRect.Ury - annotRect.Lly;

            // BBox [0 0 100 20] and Rect [50 700 250 740] give sx = 2, sy = 2, tx = 50 and ty =
            // 700, so the box corner (0,0) lands on (50,700) and (100,20) lands on (250,740).
            var sx = targetW / bboxW;
            var sy = targetH / bboxH;

            var tx = annotRect.Llx - (bbox.Llx * sx);
            var ty = annotRect.Lly - (bbox.Lly * sy);

            var matrixToAnnotRect = new AffineTransform(
                (float)sx, 0, 0,
                (float)sy,
                (float)tx, (float)ty);

            // Without a complete /Matrix, only the box-to-rectangle cm is emitted.
            if (!dict.TryGetValue("/Matrix", out QPdfArray formMatrixArr)
                || formMatrixArr.Length < 6)
                return (matrixToAnnotRect, null);

            var m11 = (float)formMatrixArr[0].ReadNumber();
            var m12 = (float)formMatrixArr[1].ReadNumber();
            var m21 = (float)formMatrixArr[2].ReadNumber();
            var m22 = (float)formMatrixArr[3].ReadNumber();
            var mx = (float)formMatrixArr[4].ReadNumber();
            var my = (float)formMatrixArr[5].ReadNumber();

            // Do applies the form's /Matrix after the current transformation, so concatenating its
            // inverse first leaves matrixToAnnotRect as the net mapping of form coordinates.
            var inv = new AffineTransform(m11, m12, m21, m22, mx, my).Inverse;

            return (matrixToAnnotRect, inv);
        }

        // q [cm]* [cm]* Do Q
        static string BuildFormXObjectPaint(
            string name,
            AffineTransform b,
            AffineTransform? invFormMatrix)
        {
            var sb = new StringBuilder();
            // q and Q save and restore the graphics state, so these cm operators do not affect
            // content appended later.
            sb.AppendLine("q");
            AppendCm(sb, b);
            if (invFormMatrix is not null)
                AppendCm(sb, invFormMatrix);

            sb.Append(name).AppendLine(" Do");
            sb.AppendLine("Q");

            return sb.ToString();

            static void AppendCm(StringBuilder sb, AffineTransform b)
            {
                // Invariant culture keeps a period as the decimal separator, which content streams
                // require.
                sb.AppendFormat(CultureInfo.InvariantCulture,
                    "{0} {1} {2} {3} {4} {5} cm\n",
                    b.M11, b.M21, b.M12, b.M22, b.OffsetX, b.OffsetY);
            }
        }
    }
}
