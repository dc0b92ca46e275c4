/*
 * Cleans Excel workbooks by plugging a fixed list of spreadsheet steps into the shared Open XML
 * cleaner. The base class opens the package through Open and calls the scan or clean hook, and
 * each hook builds a new step list and runs it in order. During cleaning all steps share one
 * XlsxCleaningContext, which the calculation-chain cleanup reads once every step has finished.
 */
using DocumentFormat.OpenXml.Packaging;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Cleaners.Xlsx;
using Lornetec.Sweeper.Engine.Utils;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal sealed class XlsxCleaner : OpenXmlCleaner<SpreadsheetDocument>
{
    public XlsxCleaner(IDispatchingCleaner cleaner) : base(cleaner)
    {
    }

    protected override SpreadsheetDocument Open(Stream stream, bool isEditable)
        => SpreadsheetDocument.Open(stream, isEditable);

    /// <summary>
    /// Built fresh on each call; the order sets the order in which steps see and change the
    /// workbook, and embedded images get the dispatching cleaner and config.
    /// </summary>
    private IStep[] Steps(IDateFormatter dateFormatter, Config config)
        => new IStep[]
        {
            new Xlsx.CoreProperties(dateFormatter),
            new Xlsx.ExtendedProperties(),
            new CustomXml(),
            new Xlsx.XmlComments(),
            new Xlsx.DataConnections(),
            new SmartTags(),
            new Xlsx.Hyperlinks(),
            new CustomViewSettings(),
            new Xlsx.PrinterSettings(),
            new Headers(),
            new Footers(),
            new Xlsx.HiddenObjects(),
            new Xlsx.OleObjects(),
            new Xlsx.InkAnnotations(),
            new Xlsx.Charts(),
            new Xlsx.Pictures(),
            new Xlsx.ObfuscatedText(),
            new Xlsx.VbaCode(),
            new ScenarioSets(),
            new ScenarioComments(),
            new Links(),
            new CustomProperties(),
            new Xlsx.CustomUi(),
            new Thumbnails(),
            new DefinedNames(),
            new DefinedNameComments(),
            new Xlsx.WorksheetProperties(),
            new HiddenColumns(),
            new HiddenRows(),
            new HiddenSheets(),
            new Xlsx.SmallText(),
            new Formulas(),
            new Xlsx.AlternativeText(),
            new Xlsx.EmbeddedImages(_cleaner, config),
        };

    protected override void RunStepsScan(
        SpreadsheetDocument doc,
        IDateFormatter dateFormatter,
        Config config,
        FileScanBuilder context)
    {
        var steps = Steps(dateFormatter, config);
        foreach (var step in steps)
        {
            step.Scan(doc, context);
        }
    }

    protected override void RunStepsClean(
        SpreadsheetDocument doc,
        IDateFormatter dateFormatter,
        Config config,
        FileCleaningBuilder context)
    {
        // One context per clean run, shared by every step, so state recorded by earlier steps is
        // available to later steps and to the cleanup.
        var cleaningContext = new XlsxCleaningContext();

        var steps = Steps(dateFormatter, config);
        foreach (var step in steps)
        {
            // Unlike scanning, cleaning passes the policy and the shared context to each step.
            step.Clean(config.Policy, doc, context, cleaningContext);
        }

        // Runs last, after every step has recorded its changes in the context.
        CalcChainCleanup.Apply(doc, cleaningContext);
    }
}
