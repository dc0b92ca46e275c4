using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Burns every annotation's normal appearance into its page's content stream
/// and then removes the flattened annotations from the page's /Annots array.
///
/// A filled form field carries its completed value only in its widget
/// appearance, so without the bake-in that content would be lost.
///
/// Links are the deliberate exception: they are navigable without their
/// drawing, so they are kept in the /Annots array.
/// </summary>
static class AnnotationFlattener
{
    public static void Flatten(QPdfDoc doc)
    {
        // A widget form without its own /Resources names the fonts of the
        // form's default resources; once baked into the page it has to carry
        // those resources itself.
        var acroFormDr = doc.Root
            .GetValueOrDefault<QPdfDict>("/AcroForm")
            ?.GetValueOrDefault<QPdfDict>("/DR");
        var consumed = new List<QPdfObjectId>();
        foreach (var page in doc.EnumeratePages())
        {
            var annots = page.Annots;
            if (annots == null)
                continue;
            var kept = doc.CreateArray();
            var blocks = new List<string>();
            QPdfDict? apResources = null;
            foreach (var entry in annots.Items)
            {
                // An /Annots entry that is not a dictionary is neither a
                // flattenable annotation nor a link; like links, it stays in
                // the array.
                if (!(entry is QPdfDict annot)
                    || annot.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Link")
                {
                    kept.Add(entry);
                    continue;
                }
                // Only indirectly referenced annotations that leave the array
                // are unreferenced afterwards; links stay referenced.
                if (annot.IsIndirect())
                    consumed.Add(annot.GetId());
                // By this point the annotation is already out of the kept array, so hidden, popup
                // and appearance-less annotations are removed without being drawn.
                var form = KeepForm(annot);
                if (form == null)
                    continue;
                // A missing /Matrix defaults to the identity. A form whose
                // BBox cannot be related to a /Rect is dropped without being
                // drawn.
                if (FitMatrix(annot, form) is not Affine fit)
                    continue;
                if (!form.GetDict().HasKey("/Resources") && acroFormDr != null)
                    form.GetDict().ReplaceKey("/Resources", acroFormDr);
                // The page's resources are copied at most once per page, and only when something
                // is actually drawn.
                apResources ??= CopyPageXObjectDictForEdit(doc, page);
                var name = UnusedXObjectName(apResources);
                apResources.ReplaceKey(name, form);
                blocks.Add(FormContent(fit, name));
            }
            // Only a page with no flattenable entry keeps its array untouched; such a page also
            // has no blocks.
            if (kept.Length == annots.Length)
                continue;
            if (kept.Length == 0)
                page.RemoveAnnotsArray();
            else
                page.GetHandle().ReplaceKey("/Annots", kept);
            // Appended after the existing content, so the baked appearances paint over the page.
            if (blocks.Count > 0)
                page.AppendContent(string.Join("\n", blocks));
        }
        // With the widgets baked into the pages, the form dictionary goes.
        doc.Root.RemoveKey("/AcroForm");
        // Called once for the whole document, with the ids gathered from every page.
        Annotations.Unreference(doc, consumed);
    }

    /// <summary>
    /// The normal appearance a bake-in paints, or null for an annotation that
    /// draws nothing: hidden, noView or a popup window, or one with no
    /// appearance at all.
    /// </summary>
    private static QPdfStream? KeepForm(QPdfDict annot)
    {
        // Annotation flag bits 2 (Hidden) and 6 (NoView), counted from 1; an absent /F counts as
        // 0, so the annotation is drawn.
        const long hiddenNoView = 0x02 | 0x20;
        var flags = annot.GetValueOrDefault<QPdfInteger>("/F")?.Value ?? 0;
        if ((flags & hiddenNoView) != 0
            || annot.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Popup")
            return null;
        var normal = annot.GetValueOrDefault<QPdfDict>("/AP")
            ?.GetValueOrDefault<QPdfObject>("/N");
        return normal switch
        {
            QPdfStream form => form,
            // An appearance-state dictionary, the selected substream becomes
            // the drawn one; a dictionary without an /AS, or an /AS naming no
            // entry, selects nothing and paints nothing.
            QPdfDict states when annot.GetValueOrDefault<QPdfName>("/AS") is { } state
                => states.GetValueOrDefault<QPdfStream>(state.Value),
            _ => null,
        };
    }

    /// <summary>
    /// Affine taking the form, as placed by its own /Matrix, onto the
    /// annotation's /Rect: the form's BBox transformed by the matrix is
    /// fitted into the rectangle. null where the annotation has no rectangle,
    /// the form has no four-number BBox, or the mapped BBox is degenerate.
    /// </summary>
    private static Affine? FitMatrix(QPdfDict annot, QPdfStream form)
    {
        var formDict = form.GetDict();
        var rect = Annotations.RectOf(annot);
        if (rect == null
            || formDict.GetValueOrDefault<QPdfArray>("/BBox") is not { Length: 4 } box)
            return null;
        var bbox = QPdfRect.FromArray(box);
        var matrix = Affine.Of(formDict.GetValueOrDefault<QPdfArray>("/Matrix"))
            ?? Affine.Identity;
        // The bounds of the BBox corners under the form's own matrix: a
        // rotating or skewing matrix maps the corners outside the BBox's own
        // bounds, and the corner bounds name the area the form actually draws.
        var corners = new (double X, double Y)[]
        {
            (bbox.Llx, bbox.Lly),
            (bbox.Urx, bbox.Lly),
            (bbox.Llx, bbox.Ury),
            (bbox.Urx, bbox.Ury),
        }.Select(p => matrix.Apply(p.X, p.Y)).ToList();
        var minX = corners.Min(p => p.X);
        var minY = corners.Min(p => p.Y);
        var maxX = corners.Max(p => p.X);
        var maxY = corners.Max(p => p.Y);
        // The min/max pairs accept /Rect corners listed in either order.
        var l = Math.Min(rect.Llx, rect.Urx);
        var b = Math.Min(rect.Lly, rect.Ury);
        var r = Math.Max(rect.Llx, rect.Urx);
        var t = Math.Max(rect.Lly, rect.Ury);
        // A flat mapped BBox would divide by zero below.
        if (maxX - minX < 1e-9 || maxY - minY < 1e-9)
            return null;
        // With BBox 0 0 100 20, an identity /Matrix and /Rect 50 700 250 740, sx = 200 / 100 = 2
        // and sy = 40 / 20 = 2.
        var sx = (r - l) / (maxX - minX);
        var sy = (t - b) / (maxY - minY);
        // For that example the result is [2 0 0 2 50 700], which maps corner (0,0) to (50,700) and
        // corner (100,20) to (250,740); the form's own /Matrix is still applied by Do, inside this
        // transform.
        return new Affine(sx, 0, 0, sy, l - minX * sx, b - minY * sy);
    }

    /// <summary>
    /// The page's /XObject name map as a writable copy: the page's resources
    /// are copied for editing and their /XObject map is replaced by a clone
    /// (or a new empty map), so a map shared with other pages is left as it is.
    /// </summary>
    private static QPdfDict CopyPageXObjectDictForEdit(QPdfDoc doc, QPdfPage page)
    {
        var resources = page.CopyResourcesForEdit();
        var existing = resources.GetValueOrDefault<QPdfDict>("/XObject");
        var copy = existing != null ? existing.Clone() : null;
        var names = copy ?? doc.CreateDict();
        resources.ReplaceKey("/XObject", names);
        return names;
    }

    private static string UnusedXObjectName(QPdfDict names)
    {
        var keys = names.GetKeys().ToHashSet();
        for (int i = 0; ; i++)
        {
            // The keys are names that include the leading slash. Counting up from 0 always ends,
            // because the map has finitely many keys.
            var candidate = $"/BindAp{i}";
            if (!keys.Contains(candidate))
                return candidate;
        }
    }

    /// <summary>
    /// The operators carrying the form into the annotation's place, with the
    /// numbers formatted by PageContent.Num. The q/Q pair keeps the
    /// transformation from reaching the rest of the page.
    /// </summary>
    private static string FormContent(Affine m, string name) =>
        $"q {Num(m.A)} {Num(m.B)} {Num(m.C)} {Num(m.D)} {Num(m.E)} {Num(m.F)} cm {name} Do Q";

    private static string Num(double v) => PageContent.Num(v);
}
