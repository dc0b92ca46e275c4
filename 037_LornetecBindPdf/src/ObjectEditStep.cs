using Clipper2Lib;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

// Annotations. Those whose rectangle touches an active redaction region are removed;
// a direct annotation under a region refuses the step.
public sealed class ObjectEditStep : IPageEditStep
{
    public string Id => "objects";

    public StepOutcome Apply(PageEditContext context, CancellationToken ct)
    {
        if (context.Page.Annots is not { } annots)
            return new StepOutcome.Unchanged();

        RedactionRegions zones = RedactionRegions.For(context, cropBands: true);
        if (zones.IsEmpty)
            return new StepOutcome.Unchanged();

        // Annotations wholly outside the active zones stay; only those touching a zone
        // go, and only as free-standing objects.
        List<QPdfDict> doomed = [];
        foreach (QPdfDict annot in annots.Items.OfType<QPdfDict>())
        {
            // An annotation without a readable rectangle is kept.
            if (Annotations.RectOf(annot) is not { } rect)
                continue;

            // /Rect corners may come in any order. For example, [100 200 50 20] becomes the box
            // 50,20 to 100,200.
            var box = new Box(
                Math.Min(rect.Llx, rect.Urx),
                Math.Min(rect.Lly, rect.Ury),
                Math.Max(rect.Llx, rect.Urx),
                Math.Max(rect.Lly, rect.Ury));

            if (zones.FillTouches(new PathsD { box.ToPath() }, FillRule.NonZero))
            {
                // The step returns before anything is removed, so one direct annotation in a zone
                // leaves the whole page untouched.
                if (!annot.IsIndirect())
                    return new StepOutcome.Refused("directAnnotation", "");

                doomed.Add(annot);
            }
        }

        IReadOnlyList<RemovedItem> removed = Annotations.Remove(context.Doc, doomed);
        // The removed count goes into the fourth slot of the stats.
        return removed.Count > 0
            ? new StepOutcome.Edited(new RewriteStats(0, 0, 0, removed.Count), removed)
            : new StepOutcome.Unchanged();
    }

}
