/*
 * Builds a PowerPoint redline request for the context's left and right files, sends it to a runner
 * and returns the runner's response as a task. Run passes the tracked runner call from RunInternal
 * to SetResult. RunInternal checks cancellation first, then builds the request from the context's
 * redline profile and output type. The options are read from context.Settings when Run is called,
 * not when the task is constructed.
 */
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lornetec.CompareTool.Telemetry;
using Lornetec.ExceptionHandling;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Pptx.Redline; // for PowerPointRedlineConfig (renderer settings)
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

/// <summary>Runs the PowerPoint redline task on the runner.</summary>
public sealed class PowerPointRedlineTask : ComparisonTaskBase<PowerPointRedlineResponse>
{
  /// <summary>
  /// Callers supply only the context and token through this delegate; the runner service is the one
  /// constructor parameter outside its signature.
  /// </summary>
  public delegate PowerPointRedlineTask Factory(
    PreprocessedComparisonContext context,
    CancellationToken cancellationToken);

  private static readonly ILog _log = LogManager.GetLogger(typeof(PowerPointRedlineTask));

  private readonly PreprocessedComparisonContext _context;
  private readonly CancellationToken _cancellationToken;
  private readonly IRunnersService _runnersService;

  public PowerPointRedlineTask(
    PreprocessedComparisonContext context,
    CancellationToken cancellationToken,
    IRunnersService runnersService)
  {
    _context = context;
    _cancellationToken = cancellationToken;
    _runnersService = runnersService;
  }

  /// <summary>Maps to the <see cref="ComparisonStep.PowerPointRedline"/> timing bucket.</summary>
  public override ComparisonStep Name => ComparisonStep.PowerPointRedline;

  /// <summary>Sends the request to the runner and records the result on the task.</summary>
  public Task<PowerPointRedlineResponse> Run()
  {
    return SetResult(RunInternal());
  }

  private Task<PowerPointRedlineResponse> RunInternal()
  {
    // A cancelled token throws synchronously here, since RunInternal is not async, so the
    // exception leaves Run before SetResult receives any task.
    _cancellationToken.ThrowIfCancellationRequested();

    var request = ToPowerPointRedlineRequest(_context);
    // The class's _log and the PowerPointRedline statistics event name label the tracking for this
    // call.
    return _runnersService
      .RunAsync<PowerPointRedlineResponse>(request, _cancellationToken)
      .WithTracking(TrackingContextFactory.ForComparisonTask(_log, _context, StatisticsEventName.PowerPointRedline));
  }

  private PowerPointRedlineRequest ToPowerPointRedlineRequest(PreprocessedComparisonContext context)
  {
    // One profile setting, CompareGroupedShapesAndSmartArt, drives both CompareGroupedShapes and
    // CompareSmartArt, so the request can never set them differently. GenerateChangeList is true
    // only when OutputType equals ComparisonOutput.Redline; for any other output type it is false.
    // MarkupSettings takes the profile's RedlineMarkupScheme, not a field of
    // PowerPointRedlineSettings.
    return new PowerPointRedlineRequest(context.Id)
    {
      LeftPowerPointFilePath = context.Left.FilePath,
      RightPowerPointFilePath = context.Right.FilePath,
      RedlineConfig = new PowerPointRedlineConfig
      {
        AutoAdjustLayoutToResolveOverlappingEdits = context.Settings.RedlineProfile.PowerPointRedlineSettings.AutoAdjustLayoutToResolveOverlappingEdits,
        CompareTables = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareTables,
        CompareImages = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareImages,
        CompareText = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareText,
        CompareGroupedShapes =
          context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareGroupedShapesAndSmartArt,
        CompareSmartArt = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareGroupedShapesAndSmartArt,
        CompareSlideNumbers = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareSlideNumbers,
        CompareSpeakerNotes = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareSpeakerNotes,
        CompareMasterSlide = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareMasterSlide,
        CompareCharts = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareCharts,
        CompareComments = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareComments,
        CompareTextStyling = context.Settings.RedlineProfile.PowerPointRedlineSettings.CompareTextStyling,
        ShowMatchesInGreyscale = context.Settings.RedlineProfile.PowerPointRedlineSettings.ShowMatchesInGreyscale,
        ShowShapeMoves = context.Settings.RedlineProfile.PowerPointRedlineSettings.ShowShapeMoves,
        MarkupSettings = context.Settings.RedlineProfile.RedlineMarkupScheme
      },
      GenerateChangeList = context.Settings.OutputType == ComparisonOutput.Redline
    };
  }
}
