/*
 * Cleans PowerPoint presentations by plugging a fixed list of presentation steps into the shared
 * Open XML cleaner. The base class opens the package through Open and then calls the scan or clean
 * hook; each hook builds a new step list and runs it in order. Cleaning passes the policy from the
 * configuration to each step, while scanning passes only the document and report.
 */
using System.Text.Encodings.Web;

using DocumentFormat.OpenXml.Packaging;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Cleaners.Pptx;
using Lornetec.Sweeper.Engine.Utils;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal sealed class PptxCleaner : OpenXmlCleaner<PresentationDocument>
{
    public PptxCleaner(IDispatchingCleaner cleaner) : base(cleaner)
    {
    }

    protected override PresentationDocument Open(Stream stream, bool isEditable)
        => PresentationDocument.Open(stream, isEditable);

    /// <summary>
    /// A new array is built on each call, so no step instance is shared between runs; embedded
    /// images get the dispatching cleaner and config for nested content.
    /// </summary>
    private IStep[] Steps(IDateFormatter dateFormatter, Config config)
        => new IStep[]
        {
            new CoreProperties(dateFormatter),
            new ExtendedProperties(),
            new Comments(dateFormatter),
            new CustomUi(),
            new CustomXml(),
            new XmlComments(),
            new ObfuscatedText(),
            new OffSlideContent(),
            new Tags(),
            new Footers(),
            new Headers(),
            new Hyperlinks(),
            new Notes(),
            new HiddenSlides(),
            new Thumbnails(),
            new VbaCode(),
            new MediaFiles(MediaType.Audio),
            new MediaFiles(MediaType.Video),
            new InkAnnotations(),
            new AlternativeText(),
            new HiddenObjects(),
            new Animations(),
            new OleObjects(),
            new SmallText(),
            new UnusedMasters(),
            new EmbeddedImages(_cleaner, config),
        };

    protected override void RunStepsScan(
        PresentationDocument doc,
        IDateFormatter dateFormatter,
        Config config,
        FileScanBuilder context)
    {
        foreach (var step in Steps(dateFormatter, config))
        {
            step.Scan(doc, context);
        }
    }

    protected override void RunStepsClean(
        PresentationDocument doc,
        IDateFormatter dateFormatter,
        Config config,
        FileCleaningBuilder context)
    {
        foreach (var step in Steps(dateFormatter, config))
        {
            // Steps run in list order on the same document, so each step sees the changes made by
            // the ones before it.
            step.Clean(config.Policy, doc, context);
        }
    }
}
