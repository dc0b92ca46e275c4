/*
 * Removes redacted glyphs from a page's text. It first checks that the letter map still matches
 * the page's letters, then selects the glyphs to remove and rewrites each show operator that held
 * them. After that it strips replacement text from the markers around those glyphs. A
 * RefusedException thrown anywhere in this path becomes a Refused outcome rather than escaping.
 */
using System.Runtime;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf;

public sealed class TextEditStep : IPageEditStep
{
    public string Id => "text";

    public StepOutcome Apply(PageEditContext context, CancellationToken ct)
    {
        // With no rects, whole images or ranges there is nothing to match, so the page is left
        // alone.
        if (context.Redaction.Rects.Count == 0
            && context.Redaction.WholeImages.Count == 0
            && context.Redaction.Ranges.Count == 0)
        {
            return new StepOutcome.Unchanged();
        }

        try
        {
            LetterMap map = context.Edits.Map;

            // A non-null result describes how the map and the page's letters differ.
            string? mismatch = map.Reconcile(context.Source.GetPage(context.Redaction.Page).Letters);
            if (mismatch != null)
            {
                return new StepOutcome.Refused("letterMapMismatch", mismatch);
            }

            List<MappedGlyph> removed = TextRemoval.Select(map, context.Areas(), context.Redaction);
            if (removed.Count == 0)
            {
                return new StepOutcome.Unchanged();
            }

            // A NaN kerning could not be written as a TJ number, so this is checked before any
            // writer call.
            if (removed.Any(g => double.IsNaN(g.Kern)))
            {
                return new StepOutcome.Refused("unkernableGlyph", null);
            }

            PageContentWriter writer = context.Edits.Writer;

            // Rewrite every show operator that lost glyphs.
            foreach (var group in removed.GroupBy(g => (g.Frame, g.Op)))
            {
                ct.ThrowIfCancellationRequested();

                (ContentFrame frame, int op) = group.Key;

                writer.Replace(frame, op, ShowTextRewrite.Rewrite(frame.Ops[op], [.. group]));
            }

            // Then strip the replacement text from the markers around the removed glyphs.
            foreach (ReplacementText replacement in removed.SelectMany(g => g.ReplacementText).Distinct())
            {
                if (replacement.Named)
                {
                    // A named property list is not rewritten inline; stripping it is handed to the
                    // shared edits.
                    context.Edits.RequireNamedTextStripped(replacement.Frame, replacement.Op);
                }
                else
                {
                    writer.Replace(replacement.Frame, replacement.Op, ReplacementText.Rewrite(replacement.Frame.Ops[replacement.Op]));
                }
            }

            return new StepOutcome.Edited(
                new RewriteStats(removed.Count, 0, 0, 0),
                [new RemovedItem(context.Redaction.Page, RemovedKind.Text, $"{removed.Count} glyphs")]);
        }
        catch (RefusedException refused)
        {
            // The refusal's reason and detail pass through unchanged.
            return new StepOutcome.Refused(refused.Reason, refused.Detail);
        }
    }
}
