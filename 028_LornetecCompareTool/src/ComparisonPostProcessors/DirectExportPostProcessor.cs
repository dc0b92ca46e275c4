/*
 * Turns finished comparison results into a result that points at one exported file, but only while
 * the offline license validates. Each Run overload checks Licensed first and returns null when it
 * fails. Word redline, revision and text-only results go through the additional-pages composer,
 * and its output becomes the file path. Excel, PowerPoint, departures-table and changed-pages
 * results pass the output path from their own response straight through.
 */
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

public class DirectExportPostProcessor(
    IOfflineLicenseValidator licenseValidator,
    ExportAdditionalPagesComposer additionalPagesComposer
) : IPostProcessor<DocxRevisionComparisonResult>,
    IPostProcessor<DocxRedlineExportComparisonResult>,
    IPostProcessor<PptxRedlineExportComparisonResult>,
    IPostProcessor<XlsxRedlineExportComparisonResult>,
    IPostProcessor<DocxDeparturesTableComparisonResult>,
    IPostProcessor<DocxRedlineChangedPagesComparisonResult>,
    IPostProcessor<DocxTextOnlyComparisonResult>
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(DirectExportPostProcessor));

    /// <summary>
    /// Evaluated on every access, so each Run call validates the license again. A license that
    /// stops being valid between comparisons makes the later results null.
    /// </summary>
    private bool Licensed => licenseValidator.Validate().Status == LicenseStatus.Valid;
    
    public IPostProcessorResult? Run(DocxRedlineExportComparisonResult result)
    {
        return !Licensed
            ? null
            : new DirectExportPostProcessorResult(additionalPagesComposer.Run(result));
    }

    public IPostProcessorResult? Run(DocxRevisionComparisonResult result)
    {
        return !Licensed
            ? null
            : new DirectExportPostProcessorResult(additionalPagesComposer.Run(result));
    }

    public IPostProcessorResult? Run(DocxTextOnlyComparisonResult result)
    {
        return !Licensed
            ? null
            : new DirectExportPostProcessorResult(additionalPagesComposer.Run(result));
    }

    public IPostProcessorResult? Run(XlsxRedlineExportComparisonResult result)
    {
        return !Licensed
            ? null
            : new DirectExportPostProcessorResult(result.ExcelRedlineResponse.ExcelRedlineFilePath.AssertNotNull());
    }

    public IPostProcessorResult? Run(PptxRedlineExportComparisonResult result)
    {
        return !Licensed
            ? null
            : new DirectExportPostProcessorResult(result.PowerPointRedlineResponse.PowerPointRedlineFilePath.AssertNotNull());
    }

    public IPostProcessorResult? Run(DocxDeparturesTableComparisonResult result)
    {
        return !Licensed
            ? null
            : new DirectExportPostProcessorResult(result.DeparturesTableResponse.DeparturesTablePath);
    }

    public IPostProcessorResult? Run(DocxRedlineChangedPagesComparisonResult result)
    {
        // A comparison that found no changes also returns null. The caller therefore gets the same
        // answer for "no changes" as for "unlicensed".
        if (!Licensed || result.FoundNoChanges)
        {
            return null;
        }

        // OutputPath needs an explicit cast to FilePath here, whereas the other overloads already
        // receive a FilePath.
        return new DirectExportPostProcessorResult((FilePath)result.ChangedPagesResponse.OutputPath);
    }
}
