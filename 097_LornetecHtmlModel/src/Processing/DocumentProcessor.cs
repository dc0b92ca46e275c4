/*
 * Builds an ordered list of processing steps from the options: the tbody step always comes first,
 * and each other step is added only when its option asks for it. The processor runs each step's
 * pre-processing right after parsing, and runs post-processing in reverse list order.
 */
using Lornetec.Html.Model.Lists;
using Lornetec.Html.Model.Processing.Steps;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Processing;

public class DocumentProcessor
{
    private readonly SimplifyingHtmlParser parser;
    private readonly List<IProcessingStep> processingSteps;

    public DocumentProcessor(ProcessingOptions options)
    {
        this.parser = new SimplifyingHtmlParser(options);

        // List order fixes the order of Preprocess calls, and therefore the reverse order of
        // Postprocess calls.
        this.processingSteps =
        [
            new TBodyProcessor(),
            .. options.EmptyParagraphHandling == EmptyParagraphHandling.Normalise
                ? new IProcessingStep[] { new EmptyParagraphNormaliser() }
                : [],
            .. options.BlockHandling != BlockHandling.Maintain
                ? new IProcessingStep[] { new BlockContainerProcessor() }
                : [],
            .. options.ListHandling == ListHandling.UnwrapListContainers
                ? new IProcessingStep[] { new ListProcessor() }
                : [],
            .. options.StrikethroughAndUnderlineHandling == StrikethroughAndUnderlineHandling.ConvertToStylesSerializeElements
                ? new IProcessingStep[] { new StrikethroughAndUnderlineProcessor() }
                : []
        ];
    }

    public HtmlDocument ParseAndPreprocess(string html)
    {
        var document = this.parser.Parse(html);
        foreach (var step in this.processingSteps)
        {
            step.Preprocess(document);
        }

        return document;
    }

    public void Postprocess(HtmlDocument document)
    {
        // The last step to preprocess is the first to postprocess. With the tbody, empty-paragraph
        // and list steps, Postprocess runs list, then empty-paragraph, then tbody.
        foreach (var step in this.processingSteps.EnumerateReversed())
        {
            step.Postprocess(document);
        }
    }
}
