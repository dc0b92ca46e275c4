using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using log4net;

namespace Lornetec.Html.Compare.Formatting;

/// <summary>
/// Formats a compare result for redline display.
/// </summary>
internal class RedlineFormatter
{
    private readonly HtmlParagraphFormatter paragraphFormatter;
    readonly HtmlImageFormatter HtmlImageFormatter;
    readonly HtmlTextElementFormatter HtmlTextElementFormatter;
    readonly HtmlTableCellFormatter HtmlTableCellFormatter;

    /// <summary>
    /// The formatter used for formatting paragraphs.
    /// </summary>
    public HtmlParagraphFormatter ParagraphFormatter => paragraphFormatter;

    /// <summary>
    /// Creates a new instance of the <see cref="RedlineFormatter"/> class.
    /// </summary>
    /// <param name="redlineSettings">The settings to use for the formatting.</param>
    /// <param name="layoutOptimisation">The layout optimisation setting to use for the formatting.</param>
    /// <param name="cache">The image variant cache if optimisation is enabled. Can be 'null'.</param>
    public RedlineFormatter(RedlineSettings redlineSettings, LayoutOptimisation layoutOptimisation, ImageVariantCache? cache = null)
    {
        HtmlTextElementFormatter = new HtmlTextElementFormatter(redlineSettings);
        HtmlTableCellFormatter = new HtmlTableCellFormatter(redlineSettings);
        HtmlImageFormatter = new HtmlImageFormatter(redlineSettings, layoutOptimisation, cache);
        // The paragraph formatter shares the text formatter instance, so both work on the same
        // text element settings.
        paragraphFormatter = new HtmlParagraphFormatter(redlineSettings, layoutOptimisation, HtmlTextElementFormatter);
    }

    /// <summary>
    /// Applies redline formatting to the given document.
    /// </summary>
    /// <param name="document">The document to apply the formatting to.</param>
    /// <param name="listUnits">The list conversion units to be unified.</param>
    public void ApplyRedlineFormatting(HtmlDocument document, ListConversionUnits? listUnits = null)
    {
        // Clean up whitespace that sits with any paragraph marker for list markers
        foreach (HtmlParagraph paragraph in document.Body.Descendants<HtmlParagraph>().ToList())
        {
            // Runs first so the trimmed runs are already matched and get no insertion or deletion
            // styling below.
            ListMarkerWhitespaceTrimmer.Trim(paragraph);
        }

        // Must precede the loop: paragraph formatting depends on the conversion units set up here.
        // Null is passed through as given.
        ParagraphFormatter.PrepareConversionUnits(document, listUnits);

        // Apply formatting to all elements
        foreach (IRevisable element in document.Body.Descendants<IRevisable>().ToList())
        {
            // The list is copied before formatting, since formatting can change the tree. Types
            // other than these four are skipped.
            switch (element)
            {
                case HtmlTextElement textElement:
                    HtmlTextElementFormatter.ApplyRedlineFormatting(textElement);
                    break;

                case HtmlParagraph paragraph:
                    ParagraphFormatter.ApplyRedlineFormatting(paragraph);
                    break;

                case HtmlTableCell cell:
                    HtmlTableCellFormatter.ApplyRedlineFormatting(cell);
                    break;

                case HtmlImage image:
                    HtmlImageFormatter.ApplyRedlineFormatting(image);
                    break;
            }
        }
    }

    /// <summary>
    /// Restores the change types of the the revisable elements in the given document to what they were
    /// before the redline formatting was applied.
    /// </summary>
    /// <param name="document">The document to operate on.</param>
    public void RestoreChangeTypes(HtmlDocument document)
    {
        foreach (IRevisable element in document.Body.Descendants<IRevisable>().ToList())
        {
            switch (element)
            {
                case HtmlTextElement textElement:
                    HtmlTextElementFormatter.RestoreChangeType(textElement);
                    break;

                case HtmlParagraph paragraph:
                    ParagraphFormatter.RestoreChangeType(paragraph);
                    break;

                case HtmlTableCell cell:
                    HtmlTableCellFormatter.RestoreChangeType(cell);
                    break;

                case HtmlImage image:
                    HtmlImageFormatter.RestoreChangeType(image);
                    break;
            }
        }
    }

    /// <summary>
    /// Removes redline formatting from the given element and all of its descendants.
    /// </summary>
    /// <param name="element">The element to operate on.</param>
    public void RemoveRedlineFormatting(HtmlElement element)
    {
        // Find any revisable elements that need formatting and format them
        // Collect the elements first, because formatting may remove them from the DOM
        IEnumerable<IRevisable> revisableElements = element switch
        {
            HtmlContainer container => container.DescendantsAndSelf().OfType<IRevisable>(),
            IRevisable revisable    => [revisable],
            _                       => []
        };

        // Copying first matters because removing formatting may take elements out of the DOM
        // during the walk.
        foreach (IRevisable revisable in revisableElements.ToList())
        {
            RemoveRedlineFormatting(revisable);
        }
    }

    private void RemoveRedlineFormatting(IRevisable revisable)
    {
        switch (revisable)
        {
            case HtmlTextElement textElement:
                HtmlTextElementFormatter.RemoveRedlineFormatting(textElement);
                return;
            case HtmlParagraph paragraph:
                paragraphFormatter.RemoveRedlineFormatting(paragraph);
                return;
            case HtmlTableCell cell:
                HtmlTableCellFormatter.RemoveRedlineFormatting(cell);
                return;
            case HtmlImage image:
                HtmlImageFormatter.RemoveRedlineFormatting(image);
                return;
        }
    }
}
