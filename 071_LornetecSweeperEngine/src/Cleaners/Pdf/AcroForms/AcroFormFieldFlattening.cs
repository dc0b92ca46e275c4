/*
 * Reports the button-type fields of a PDF form and, when cleaning, flattens the widget annotations
 * of those fields the policy marks for removal, then deletes those fields. Scan only records a
 * name/value entry for each terminal button field. Clean records the same entries with the
 * policy's action, then plans, flattens and prunes, in that order. The plan is shared state:
 * FlattenAnnotationAppearances fills each field's set of flattened widget IDs, and only fields
 * whose set then equals the expected set are removed. Once no fields remain, /AcroForm is dropped
 * from the document root.
 */
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf.AcroForms;

internal sealed class AcroFormFieldFlattening : IStep
{
    public void Scan(
        IDispatchingCleaner cleaner,
        Config config,
        QPdfDoc doc,
        FileScanBuilder report)
    {
        var acroForm = doc.AcroForm;
        // A missing form or one with no fields gives nothing to report.
        if (acroForm is null || !acroForm.HasFields)
        {
            return;
        }

        foreach (var field in acroForm.EnumerateTerminalFields())
        {
            if (field.FieldType == QPdfFieldType.Button)
            {
                report.Add(new MetadataEntry.FormField(GetFormFieldData(field)));
            }
        }
    }

    public void Clean(
        IDispatchingCleaner cleaner,
        Config config,
        QPdfDoc doc,
        FileCleaningBuilder report)
    {
        var acroForm = doc.AcroForm;
        if (acroForm is null || !acroForm.HasFields)
        {
            return;
        }

        // The plan maps each widget ID to the field that claimed it first. The page pass needs
        // this to find its owner.
        var (fieldsToFlatten, fieldsByAnnotId) =
            PlanFieldFlattening(acroForm, config, report);

        if (fieldsToFlatten.Count == 0)
        {
            return;
        }

        FlattenAnnotationAppearances(doc, fieldsByAnnotId);

        // A field is removed only when every widget it expected was flattened. A field with any
        // widget still unflattened keeps its dictionary, because that widget still belongs to it.
        foreach (var pair in fieldsToFlatten.Where(f =>
            f.FlattenedAnnotIds.SetEquals(f.ExpectedAnnotIds)))
        {
            acroForm.RemoveFieldAndPruneParents(pair.Field);
        }

        // Removing the last field also removes the form dictionary, so no empty /AcroForm is left
        // behind.
        if (!acroForm.HasFields)
        {
            doc.Root.RemoveKey("/AcroForm");
        }
    }

    private static string? GetFormFieldData(IQPdfTerminalFieldDict field)
    {
        var name = field switch
        {
            QPdfTerminalFieldDict t => t.PartialName?.Value,
            QPdfMergedFieldAndAnnotDict m => m.PartialName?.Value,
            _ => null,
        };

        // An empty partial name counts as no name. For example, a name of "" with value "Yes"
        // yields just "Yes".
        if (name is not null && name.IsNullOrEmpty())
        {
            name = null;
        }

        var value = (field.Value as QPdfString)?.Value;

        // For example, name "Agree" with string value "On" gives "Agree=On". A name alone gives
        // the name. Neither gives null. A value that is not a QPdfString counts as absent.
        return (name, value) switch
        {
            (null, null) => null,
            (_, null) => name,
            (null, _) => value,
            (_, _) => $"{name}={value}",
        };
    }

    private static (
        List<FieldToFlatten> FieldsToFlatten,
        Dictionary<QPdfObjectId, FieldToFlatten> FieldsByAnnotId)
        PlanFieldFlattening(
            QPdfAcroForm acroForm,
            Config config,
            FileCleaningBuilder report)
    {
        var fieldsToFlatten = new List<FieldToFlatten>();
        var fieldsByAnnotId = new Dictionary<QPdfObjectId, FieldToFlatten>();

        foreach (var terminalField in acroForm.EnumerateTerminalFields())
        {
            if (terminalField.FieldType != QPdfFieldType.Button)
            {
                continue;
            }

            var entry = new MetadataEntry.FormField(GetFormFieldData(terminalField));
            // Every button field is reported with its action, even ones that are not removed.
            var action = config.Policy.GetAction(report.Path, entry);
            report.Add(entry, action);

            if (action is not CleaningAction.Remove)
            {
                continue;
            }

            var annotationIds = new HashSet<QPdfObjectId>(
                EnumerateAnnotationIds(terminalField));
            // A field with no widget IDs has nothing to flatten, so it is left out of the plan and
            // never removed.
            if (annotationIds.Count == 0)
            {
                continue;
            }

            var ftf = new FieldToFlatten(terminalField, annotationIds);
            fieldsToFlatten.Add(ftf);

            // First claim wins. If a later field shares a widget ID that is already mapped, its
            // flattened set can never equal its expected set, so that later field is kept.
            foreach (var id in annotationIds.Where(key => !fieldsByAnnotId.ContainsKey(key)))
            {
                fieldsByAnnotId.Add(id, ftf);
            }
        }

        return (fieldsToFlatten, fieldsByAnnotId);
    }

    private static void FlattenAnnotationAppearances(
        QPdfDoc doc,
        Dictionary<QPdfObjectId, FieldToFlatten> fieldsByAnnotId)
    {
        foreach (var page in doc.EnumeratePages())
        {
            var annots = page.Annots;
            if (annots is null)
            {
                continue;
            }

            var indicesToRemove = new List<(int annotationIndex, bool removeWidget)>();

            for (var i = 0; i < annots.Length; i++)
            {
                // Only indirect dictionaries have an object ID to look up in the plan. Direct or
                // non-dictionary entries are passed over.
                if (annots[i] is not QPdfDict annotDict || !annotDict.IsIndirect())
                {
                    continue;
                }

                var annotId = annotDict.GetId();
                if (!fieldsByAnnotId.TryGetValue(annotId, out var ftf))
                {
                    continue;
                }

                var annotation = QPdfAnnotationDict.FromHandle(annotDict);
                // The appearance-stream flattener is tried first and the fallback only if it
                // returns false. If both fail, the widget stays on the page and its field stays in
                // the form.
                if (!(AnnotationAppearanceStreamFlattener.Flatten(
                        doc, page, annotation)
                    || AnnotationFallbackFlattener.Flatten(
                        doc, page, ftf.Field, annotation)))
                {
                    continue;
                }

                ftf.FlattenedAnnotIds.Add(annotId);
                // For a merged field/widget the annotation is the field dictionary itself, so it
                // is only dropped from Annots and not removed as an object.
                var removeWidget = ftf.Field is not QPdfMergedFieldAndAnnotDict;
                indicesToRemove.Add((i, removeWidget));
            }

            RemoveFlattenedAnnotations(page, indicesToRemove);
        }
    }

    private static void RemoveFlattenedAnnotations(
        QPdfPage page,
        List<(int annotationIndex, bool removeWidget)> indicesToRemove)
    {
        var annots = page.Annots;
        if (annots is null)
        {
            return;
        }

        var count = annots.Length;
        if (count == 0 || indicesToRemove.Count == 0)
        {
            return;
        }

        // Repeated indices are OR-combined. An index is removed as an object if any entry asked
        // for it. Out-of-range indices are ignored.
        var isMarkedForRemoval = new bool[count];
        var removeWidget = new bool[count];
        foreach (var (index, remove) in indicesToRemove)
        {
            if (index < 0 || index >= count)
            {
                continue;
            }

            isMarkedForRemoval[index] = true;
            removeWidget[index] |= remove;
        }

        var keep = 0;
        // Kept entries are compacted in place. With four annotations and indices 1 and 2 marked,
        // entry 3 moves to slot 1 and keep ends at 2.
        for (var i = 0; i < count; i++)
        {
            var annot = annots[i];
            if (isMarkedForRemoval[i])
            {
                if (removeWidget[i])
                {
                    annot.Remove();
                }

                continue;
            }

            if (keep != i)
            {
                annots.SetItem(keep, annot);
            }

            keep++;
        }

        // Trailing slots are removed from the end backwards, so each RemoveAt index is still valid
        // when it runs.
        for (var i = count - 1; i >= keep; i--)
        {
            annots.RemoveAt(i);
        }

        // An Annots array left empty is removed from the page.
        if (annots.Length == 0)
        {
            page.RemoveAnnotsArray();
        }
    }

    /// <summary>
    /// Pairs a planned field with the widget IDs it should lose. FlattenedAnnotIds collects those
    /// actually flattened during the page pass.
    /// </summary>
    private sealed record FieldToFlatten(
        IQPdfTerminalFieldDict Field,
        HashSet<QPdfObjectId> ExpectedAnnotIds)
    {
        public HashSet<QPdfObjectId> FlattenedAnnotIds { get; } = [];
    }

    private static IEnumerable<QPdfObjectId> EnumerateAnnotationIds(
        IQPdfTerminalFieldDict field)
    {
        switch (field)
        {
            case QPdfMergedFieldAndAnnotDict merged:
                // A merged dictionary is its own single widget.
                yield return merged.GetHandle().GetId();
                yield break;

            case QPdfTerminalFieldDict terminal:
                // A terminal field without Kids yields no IDs.
                if (terminal.Kids is not null)
                {
                    foreach (var kid in terminal.Kids.Items)
                    {
                        yield return kid.GetId();
                    }
                }

                yield break;

            default:
                throw new InvalidCaseException(field);
        }
    }
}
