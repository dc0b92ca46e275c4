using System;
using System.Threading.Tasks;
using Lornetec.Html.Compare.AcceptReject;
using Lornetec.Html.Compare.Comparison;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Compare.Selection;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Processing;

namespace Lornetec.Html.Compare;

/// <summary>
/// Entry points of the HTML compare used by the redline-in-email feature. A compare returns a
/// redline whose changes are carried by redline formatting; annotating adds a revision id to each
/// revision group, by which single revisions are then accepted or rejected.
/// </summary>
public static class HtmlCompareApi
{
    /// <summary>
    /// Compares the original with the modified HTML and returns the formatted redline with its
    /// change counts.
    /// </summary>
    public static Task<HtmlCompareResponse> Compare(HtmlCompareData data, ImageVariantCache cache)
    {
        var layoutOptimisation = Enum.Parse<LayoutOptimisation>(data.LayoutOptimisation);
        var options = new HtmlCompareOptions
        {
            LayoutOptimisation = layoutOptimisation,
            CompareImages = data.CompareImages
        };

        var leftProcessor = new DocumentProcessor(ProcessingOptions.CompareLeftOptions);
        var rightProcessor = new DocumentProcessor(ProcessingOptions.CompareRightOptions);
        var leftDocument = leftProcessor.ParseAndPreprocess(data.Original);
        var rightDocument = rightProcessor.ParseAndPreprocess(data.Modified);

        using var characterManager = UniqueCharacterManager.FromCharactersInUse(data.Original, data.Modified);
        var result = HtmlComparer.Compare(leftDocument, rightDocument, characterManager, options);
        if (!data.CompareImages)
        {
            ImageCompareNormalizer.IgnoreImageChanges(result);
        }

        // The result is built from the right document, so the right side's processing is undone.
        rightProcessor.Postprocess(result);

        var redlineFormatter = new RedlineFormatter(RedlineSettingsProvider.Settings, layoutOptimisation, cache);
        redlineFormatter.ApplyRedlineFormatting(result);
        var redline = Serialize(result);

        return Task.FromResult(new HtmlCompareResponse(redline, RevisionChangeCounter.Count(redline, redlineFormatter)));
    }

    /// <summary>
    /// Compares two plain texts, each line a paragraph, for the text-only preview.
    /// </summary>
    public static Task<HtmlCompareResponse> ComparePlainText(string original, string modified) =>
        Compare(
            new HtmlCompareData(
                PlainTextToHtmlConverter.Convert(original),
                PlainTextToHtmlConverter.Convert(modified),
                nameof(LayoutOptimisation.TaskPane)),
            null);

    /// <summary>
    /// Compares the part of the modified HTML the selection was taken from against the original,
    /// returning the redlined selection and the whole modified document with the redlined part
    /// in place. A selection that cannot be placed throws <see cref="HtmlSelectionCompareException"/>.
    /// </summary>
    public static Task<HtmlSelectionCompareResponse> CompareSelection(HtmlSelectionCompareData data, ImageVariantCache cache)
    {
        var layoutOptimisation = Enum.Parse<LayoutOptimisation>(data.LayoutOptimisation);
        var options = new HtmlCompareOptions
        {
            LayoutOptimisation = layoutOptimisation,
            CompareImages = data.CompareImages
        };

        var leftProcessor = new DocumentProcessor(ProcessingOptions.CompareLeftOptions);
        var rightProcessor = new DocumentProcessor(ProcessingOptions.CompareRightOptions);
        var leftDocument = leftProcessor.ParseAndPreprocess(data.Original);
        var rightDocument = rightProcessor.ParseAndPreprocess(data.Modified);
        var selectionDocument = new DocumentProcessor(ProcessingOptions.CompareRightOptions).ParseAndPreprocess(data.Selection);

        using var characterManager = UniqueCharacterManager.FromCharactersInUse(data.Original, data.Modified, data.Selection);
        var annotator = new SelectionAnnotator(characterManager);
        var result = HtmlSelectionComparer.CompareSelection(leftDocument, rightDocument, selectionDocument, annotator, characterManager, options);
        if (!data.CompareImages)
        {
            ImageCompareNormalizer.IgnoreImageChanges(result);
        }

        rightProcessor.Postprocess(result);
        var redlineFormatter = new RedlineFormatter(RedlineSettingsProvider.Settings, layoutOptimisation, cache);
        redlineFormatter.ApplyRedlineFormatting(result);

        // The selection is cut out between the sentinels, which then leave the whole document.
        var selectionHtml = Serialize(annotator.ExtractSelection(result));
        annotator.RemoveSentinels(result);

        return Task.FromResult(new HtmlSelectionCompareResponse(
            HtmlSelectionCompareStatus.Success,
            SelectionHtml: selectionHtml,
            RightHtml: Serialize(result),
            ChangeCounts: RevisionChangeCounter.Count(selectionHtml, redlineFormatter)));
    }

    public static HtmlSelectionCompareResponse CreateSelectionErrorResponse(HtmlSelectionCompareException exception) =>
        new(HtmlSelectionCompareStatus.SelectionError, ErrorCode: exception.ErrorCode, ErrorMessage: exception.Message);

    public static HtmlSelectionCompareResponse CreateUnexpectedErrorResponse(Exception exception) =>
        new(HtmlSelectionCompareStatus.Error, ErrorMessage: exception.Message, Stack: exception.StackTrace);

    /// <summary>
    /// Masks the text of both e-mail bodies, keeping the markup.
    /// </summary>
    public static HtmlObfuscateResponse ObfuscateEmails(HtmlObfuscateData data)
    {
        var (original, modified) = HtmlObfuscator.Run(data.Original, data.Modified);
        return new HtmlObfuscateResponse(original, modified);
    }

    /// <summary>
    /// Marks every revision group of the redline with a revision id.
    /// </summary>
    public static HtmlDocumentResponse AnnotateRevisions(HtmlAnnotationData data, ImageVariantCache cache) =>
        Edit(data.Redline, cache, (document, redlineFormatter) =>
            new RevisionGroupAnnotator(redlineFormatter).AnnotateRevisionGroups(document));

    /// <summary>
    /// Accepts the revision group with the given id: inserted content stays as plain content and
    /// deleted content goes.
    /// </summary>
    public static HtmlDocumentResponse AcceptRevision(HtmlAcceptData data, ImageVariantCache cache) =>
        Edit(data.AnnotatedRedline, cache, (document, redlineFormatter) =>
            new RevisionGroupAcceptor(redlineFormatter).AcceptRevision(document, data.RevisionId));

    /// <summary>
    /// Rejects the revision group with the given id: inserted content goes and deleted content is
    /// restored.
    /// </summary>
    public static HtmlDocumentResponse RejectRevision(HtmlAcceptData data, ImageVariantCache cache) =>
        Edit(data.AnnotatedRedline, cache, (document, redlineFormatter) =>
            new RevisionGroupAcceptor(redlineFormatter).RejectRevision(document, data.RevisionId));

    public static HtmlDocumentResponse AcceptAll(HtmlAcceptAllData data, ImageVariantCache cache) =>
        Edit(data.AnnotatedRedline, cache, (document, redlineFormatter) =>
        {
            var acceptor = new RevisionGroupAcceptor(redlineFormatter);
            foreach (var revisionGroup in RevisionGroupAnnotator.FindChildRevisionGroups(document))
            {
                acceptor.AcceptRevision(revisionGroup);
            }
        });

    public static HtmlDocumentResponse RejectAll(HtmlAcceptAllData data, ImageVariantCache cache) =>
        Edit(data.AnnotatedRedline, cache, (document, redlineFormatter) =>
        {
            var acceptor = new RevisionGroupAcceptor(redlineFormatter);
            foreach (var revisionGroup in RevisionGroupAnnotator.FindChildRevisionGroups(document))
            {
                acceptor.RejectRevision(revisionGroup);
            }
        });

    /// <summary>
    /// Turns a compare redline into editable HTML: the change types and list markers are kept as
    /// data attributes and the redline formatting is removed (see <see cref="EditorRedlinePreparer"/>).
    /// </summary>
    public static HtmlDocumentResponse PrepareEditorRedline(HtmlEditorRedlineData data)
    {
        var layoutOptimisation = Enum.Parse<LayoutOptimisation>(data.LayoutOptimisation);
        var processor = new DocumentProcessor(ProcessingOptions.AcceptRejectOptions);
        var document = processor.ParseAndPreprocess(data.Redline);
        EditorRedlinePreparer.Prepare(document, RedlineSettingsProvider.Settings, layoutOptimisation);

        processor.Postprocess(document);
        return new HtmlDocumentResponse(Serialize(document));
    }

    /// <summary>
    /// Reads an edited redline back into a redline for the given layout: the change types and list
    /// attributes written for the editor are restored, the lists rebuilt and the redline formatting
    /// applied again. The paragraph sentinels are embedded last, from the editor's attributes, so
    /// they replace the ones the formatting wrote from the rebuilt lists.
    /// </summary>
    public static HtmlDocumentResponse SerializeEditorRedline(HtmlEditorRedlineData data)
    {
        var layoutOptimisation = Enum.Parse<LayoutOptimisation>(data.LayoutOptimisation);
        var processor = new DocumentProcessor(ProcessingOptions.AcceptRejectOptions);
        var document = processor.ParseAndPreprocess(data.Redline);
        EditorRedlineReader.RestoreChangeTypes(document);

        var lists = new EditorRedlineLists();
        var listUnits = lists.Restore(document);
        new RedlineFormatter(RedlineSettingsProvider.Settings, layoutOptimisation).ApplyRedlineFormatting(document, listUnits);
        new HtmlListMarkerFormatter(RedlineSettingsProvider.Settings, layoutOptimisation).RestyleEditorMarkers(document);
        lists.UnwrapConverted(document);
        EditorRedlineReader.EmbedParagraphSentinels(document);

        processor.Postprocess(document);
        return new HtmlDocumentResponse(Serialize(document));
    }

    /// <summary>
    /// Removes the revision annotations, leaving the redline formatting in place.
    /// </summary>
    public static HtmlDocumentResponse ClearAnnotations(HtmlAnnotationData data) =>
        ClearAnnotations(data.Redline, ProcessingOptions.AnnotationClearOptions);

    /// <summary>
    /// As ClearAnnotations, for a fragment whose content sits directly in the body.
    /// </summary>
    public static HtmlDocumentResponse ClearFragmentAnnotations(HtmlAnnotationData data) =>
        ClearAnnotations(data.Redline, ProcessingOptions.FragmentAnnotationClearOptions);

    private static HtmlDocumentResponse ClearAnnotations(string redline, ProcessingOptions options)
    {
        var processor = new DocumentProcessor(options);
        var document = processor.ParseAndPreprocess(redline);
        foreach (var revisionGroup in RevisionGroupAnnotator.FindChildRevisionGroups(document))
        {
            RevisionGroupAnnotator.RemoveAnnotation(revisionGroup);
        }

        processor.Postprocess(document);
        return new HtmlDocumentResponse(Serialize(document));
    }

    /// <summary>
    /// Parses the redline for accept/reject, reads the change types back from its redline
    /// formatting, applies the edit and returns the serialized result.
    /// </summary>
    private static HtmlDocumentResponse Edit(string redline, ImageVariantCache cache, Action<HtmlDocument, RedlineFormatter> edit)
    {
        var processor = new DocumentProcessor(ProcessingOptions.AcceptRejectOptions);
        var document = processor.ParseAndPreprocess(redline);
        var redlineFormatter = new RedlineFormatter(RedlineSettingsProvider.Settings, default(LayoutOptimisation), cache);
        redlineFormatter.RestoreChangeTypes(document);

        edit(document, redlineFormatter);

        processor.Postprocess(document);
        return new HtmlDocumentResponse(Serialize(document));
    }

    private static string Serialize(HtmlDocument document) => new HtmlSerializer().Serialize(document);
}
