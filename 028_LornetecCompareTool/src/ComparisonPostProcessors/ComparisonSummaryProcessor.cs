/*
 * Adds summary pages and changes reports to comparison documents and merges them around a result
 * file. Prepare gets DOCX comparison statistics from the runner service and has
 * SummaryPageGenerator render a summary DOCX at a chosen position. PrepareChangesReport asks the
 * bundled front-end bridge for an HTML changes report and converts it to PDF through the runner
 * service. Run sorts SummaryReports into pages placed before and after the document and sends one
 * merge request. If no page applies or the merge fails, the target is copied to a temp file under
 * the requested name. Runner failures in statistics, conversion and merge are caught and yield
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.AppInsights;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using JetBrains.Annotations;
using log4net;

namespace Lornetec.CompareTool.ComparisonPostProcessors
{
  public class ComparisonSummaryProcessor
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    private readonly SummaryPageGenerator _summaryPageGenerator;
    private readonly IRunnersService _runnersService;
    private readonly SessionTempFileFactory _tempFileFactory;

    public ComparisonSummaryProcessor(
      SummaryPageGenerator summaryPageGenerator,
      IRunnersService runnersService,
      SessionTempFileFactory tempFileFactory)
    {
      _summaryPageGenerator = summaryPageGenerator;
      _runnersService = runnersService;
      _tempFileFactory = tempFileFactory;
    }

    /// <summary>
    /// A null Path means no page was produced, and the merge skips that report.
    /// </summary>
    internal record SummaryReport(ComparisonId ComparisonId, NewPagePosition Position, FilePath? Path);

    /// <summary>
    /// The redline file is both the merge target and the source of the output name. Its summary
    /// goes at the profile's default position.
    /// </summary>
    internal FilePath? Run(RedlineDocxComparisonResult result)
    {
      var report = Prepare(result.Ctx, result.DocxCompareResponse);
      var target = result.DocxRedlineGenerationTask.RedlineFilePath.AssertNotNull();
      return Run(target, target.Name, report).FilePath;
    }

    /// <summary>
    /// Same flow for the track-changes revision DOCX returned by the comparison.
    /// </summary>
    internal FilePath? Run(TcComparisonResult result)
    {
      var report = Prepare(result.Ctx, result.Response);
      FilePath target = result.Response.RevisionDocxFilePath;
      return Run(target, target.Name, report).FilePath;
    }

    internal SummaryReport Prepare(PreprocessedComparisonContext ctx, DocxCompareResponse response)
    {
      var summary = GetStatistics(ctx, response);
      return Prepare(ctx, summary);
    }

    /// <summary>
    /// A null position falls back to the redline profile's default. A null summary, which happens
    /// when statistics failed, is still passed to the generator, and a missing generated file
    /// leaves the report's Path null.
    /// </summary>
    internal SummaryReport Prepare(
      PreprocessedComparisonContext ctx,
      DocxComparisonSummary? summary,
      NewPagePosition? position = null)
    {
      var p = position ?? ctx.RedlineProfile.DefaultSummaryPagePosition;
      var summaryTempFile = _summaryPageGenerator.PrepareSummaryDocx(p, ctx.Id, summary, ctx.RedlineProfile.RedlineMarkupScheme);
      return new SummaryReport(ctx.Id, p, summaryTempFile?.FilePath);
    }

    internal SummaryReport PrepareChangesReport(
      ComparisonWindowContext ctx,
      bool includeAllChanges,
      NewPagePosition? position = null)
    {
      // Unlike Prepare, a null position becomes the enum's zero value here, not a profile default.
      var p = position.GetValueOrDefault();
      var filepath = RunChangesReport(ctx, includeAllChanges, p);
      return new SummaryReport(ctx.Context.Id, p, filepath);
    }

    internal TempFile? Run(FilePath target, FileName fileName, params SummaryReport[] reports)
    {
      // The merged file wins. Otherwise a copy of the untouched target is returned, so callers
      // still get a file under fileName.
      return
        MergeDocumentWithSummaryReports(reports, target, fileName)
        ?? TempFileFactory.AsCopyOfExistingFile(target, fileName);
    }

    private DocxComparisonSummary? GetStatistics(PreprocessedComparisonContext ctx, DocxCompareResponse response)
    {
      var docxComparisonSummaryStatsRequest = new DocxComparisonSummaryStatsRequest(ctx.Id)
      {
        DocxRevisionFile = response.RevisionDocxFilePath,
        LeftFileDisplayName = ctx.LeftInput.DisplayFileName,
        RightFileDisplayName = ctx.RightInput.DisplayFileName
      };

      // Any exception from the statistics runner becomes a null summary instead of failing the
      // comparison.
      DocxComparisonSummaryStatsResponse statsResponse = null;

      try
      {
        statsResponse = _runnersService.Run<DocxComparisonSummaryStatsResponse>(docxComparisonSummaryStatsRequest);
      }
      catch (Exception)
      {
        return null;
      }

      return statsResponse?.SummaryStatistics;
    }

    private FilePath? RunChangesReport(ComparisonWindowContext ctx, bool includeAllChanges, NewPagePosition position)
    {
      // None skips the bridge request and the PDF conversion, so no report page is added.
      if (position == NewPagePosition.None)
      {
        return null;
      }

      const string methodName = "changes-report-html";
      const string methodNameWithSuffix = methodName + "-all";

      // Blocks on the async bridge call. The "-all" suffix selects the variant that includes all
      // changes.
      var task = ctx.BundledApplication.BridgeTo.SubmitRequestAndWaitAsync(
        includeAllChanges ? methodNameWithSuffix : methodName);
      var response = task.GetAwaiter().GetResult();

      var fileTempFile = _tempFileFactory.FromFileName("changes-report.html");

      // Only the first element of the bridge response is written out as the report's HTML.
      File.WriteAllText(fileTempFile.FilePath, response[0].ToString());

      var conversionRequest = new ConversionRequest(ctx.Context.Id)
      {
        OriginalFilePath = fileTempFile.FilePath,
        TargetExtension = FileExtension.Pdf
      };

      // A failed conversion returns null, which later drops this report from the merge.
      try
      {
        var conversionResponse = _runnersService.Run<ConversionResponse>(conversionRequest);
        return conversionResponse.OutputFilePath;
      }
      catch (Exception)
      {
        return null;
      }
  
    }

    /// <param name="reports">Pages with top and/or bottom summary</param>
    /// <param name="document">Document to which summaries should be appended or prepended</param>
    /// <param name="outputFilename">Output file name of resulting docx</param>
    private TempFile? MergeDocumentWithSummaryReports(
      [NoEnumeration] IEnumerable<SummaryReport> reports,
      string document,
      FileName outputFilename)
    {
      // The id comes from the first report, even if that report has no page, so it is set whenever
      // any report is given.
      ComparisonId? comparisonId = null;
      List<SummaryReport> endReports = new List<SummaryReport>();
      List<SummaryReport> startReports = new List<SummaryReport>();

      foreach (var report in reports)
      {
        comparisonId ??= report.ComparisonId;
        if (report.Path == null)
        {
          continue;
        }

        switch (report.Position)
        {
          case NewPagePosition.None:
            break;
          case NewPagePosition.Before:
            startReports.Add(report);
            break;
          case NewPagePosition.After:
            endReports.Add(report);
            break;
          // The same file lands in both lists, so its page appears at the start and at the end of
          // the merged document.
          case NewPagePosition.BeforeAndAfter:
            startReports.Add(report);
            endReports.Add(report);
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(report), report, "Unexpected report position");
        }
      }

      // With nothing to place, no merge request is sent, and Run falls back to copying the target.
      if (startReports.Count == 0 && endReports.Count == 0)
      {
        return null;
      }

      Assert.That(comparisonId is not null);

      // Example: start reports [A, B], document D and end reports [C, E] give [A, B, D, E, C]. End
      // pages go in reverse of their input order, and MainDocumentIndex is 2.
      var reportPaths = new List<FilePath>();
      reportPaths.AddRange(startReports.Select(r => r.Path.AssertNotNull()));
      var mainDocumentIndex = reportPaths.Count;
      reportPaths.Add(document);
      reportPaths.AddRange(endReports.Select(e => e.Path.AssertNotNull()).Reverse());

      var mergeRequest = new MergeDocumentsRequest(comparisonId)
      {
        FilePaths = reportPaths,
        OutputFileName = outputFilename,
        MainDocumentIndex = mainDocumentIndex,
      };
      // The benchmark wraps the merge call, so its timing feeds the telemetry callback with this
      // comparison's id.
      using (new TelemetryBenchmark(time =>
      {
        ExceptionHandling.LoggingDto docInsightsInput =
          LoggingDtoBuilder.BuildForExecutionOfMerge(time.TotalSeconds, true, comparisonId);
        TrackInsightsPubSub.Instance.TrackCustomRequest(docInsightsInput);
      }))
      {
        // A merge failure returns null, and Run then copies the target instead.
        try
        {
          var mergeResponse = _runnersService.Run<MergeResponse>(mergeRequest);
          return TempFile.From(mergeResponse.ResultFilePath);
        }
        catch (Exception)
        {
          return null;
        }
      }
    }
  }
}
