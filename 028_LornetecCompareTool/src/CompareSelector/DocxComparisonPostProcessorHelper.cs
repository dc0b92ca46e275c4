/*
 * Helpers that prepare comparison results for the viewer. They build a relative path for each
 * result resource under a temporary location. They also build inline markup text styles from two
 * kinds of style settings, using FEBundleEnumMappings for the line styles. Finally, they narrow a
 * requested redline view to the ones it allows.
 */
using System;
using System.Drawing;
using Lornetec.CompareRunner;
using Lornetec.Docx.Common.Settings;
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.CompareSelector;

public static class DocxComparisonPostProcessorHelper
{
    /// <summary>
    /// Appends a fixed file name to tempLocationId after a slash, so tempLocationId "abc" with
    /// RedlinePdf gives "abc/redline.pdf". An enum value without an arm throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static string GetUrlToPath(DocxComparisonResultResourceType resourceType, string tempLocationId)
    {
        return resourceType switch
        {
            DocxComparisonResultResourceType.ComparisonData => tempLocationId + "/comparisonData.json",
            DocxComparisonResultResourceType.RedlinePdf => tempLocationId + "/redline.pdf",
            DocxComparisonResultResourceType.RedlinePreviewPdfPdf => tempLocationId + "/redline-preview.pdf",
            DocxComparisonResultResourceType.RevisionDocx => tempLocationId + "/revision.docx",
            DocxComparisonResultResourceType.RedlineChangedPagesPdf => tempLocationId + "/redline-changes.pdf",
            DocxComparisonResultResourceType.OriginalDocument => tempLocationId + "/original.pdf",
            DocxComparisonResultResourceType.ModifiedDocument => tempLocationId + "/modified.pdf",
            DocxComparisonResultResourceType.OriginalToRedlineScrollmap => tempLocationId +
                                                                           "/original-to-redline-scrollmap.json",
            DocxComparisonResultResourceType.ModifiedToRedlineScrollmap => tempLocationId +
                                                                           "/modified-to-redline-scrollmap.json",
            DocxComparisonResultResourceType.RedlineSummary => tempLocationId + "/summary.json",
            _ => throw new ArgumentOutOfRangeException(nameof(resourceType), resourceType, null)
        };
    }

    public static InlineMarkupSchemeTextStyle? ToViewerTextStyle(MarkupSchemeTextStyle? textStyle = null)
    {
        // A null style, which is also the default when no argument is passed, yields null instead
        // of a style.
        if (textStyle is null)
        {
            return null;
        }

        // A missing highlight falls back to transparent and a missing text colour to black, both
        // as hex RGB with a leading hash. An absent strikethrough or underline stays null in the
        // result.
        var highlightColour =
            textStyle.HighlightColour?.ToHexRgb(leadingHash: true) ??
            Color.Transparent.ToHexRgb(leadingHash: true);
        var strikethrough = textStyle.Strikethrough?.ToBundle();
        var textColour =
            textStyle.TextColor?.ToHexRgb(leadingHash: true) ??
            Color.Black.ToHexRgb(leadingHash: true);
        var underline = textStyle.Underline?.ToBundle();

        return new InlineMarkupSchemeTextStyle(highlightColour,
                                               strikethrough,
                                               textColour,
                                               underline);
    }

    public static InlineMarkupSchemeTextStyle ToViewerTextStyle(RedlineTextStyle style)
    {
        var highlightColour =
            style.HighlightColour?.ToHexRgb(leadingHash: true) ??
            Color.Transparent.ToHexRgb(leadingHash: true);
        // Unlike the overload above, strikethrough and underline are always mapped here. A value
        // missing from the FEBundleEnumMappings tables throws KeyNotFoundException from the
        // dictionary lookup.
        var strikethrough = FEBundleEnumMappings.ToBundle(style.Strikethrough);
        var textColour =
            style.TextColor?.ToHexRgb(leadingHash: true) ??
            Color.Black.ToHexRgb(leadingHash: true);
        var underline = FEBundleEnumMappings.ToBundle(style.Underline);

        return new InlineMarkupSchemeTextStyle(highlightColour,
                                               strikethrough,
                                               textColour,
                                               underline);
    }

    /// <summary>
    /// Only Inline is kept; every other requested view, such as SideBySide or ThreePane, becomes
    /// SingleDocument.
    /// </summary>
    public static EViewType ClampRedlineDefaultView(EViewType requested)
    {
        switch (requested)
        {
            case EViewType.Inline: return EViewType.Inline;
            default:  return EViewType.SingleDocument;
        }
    }
}
