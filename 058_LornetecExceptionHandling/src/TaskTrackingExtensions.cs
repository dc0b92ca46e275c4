/*
 * Wraps an awaited task so that its final status and elapsed time go to the context's factory once
 * the await ends, whether it succeeds, faults or is cancelled. The resulting LoggingDto is logged
 * and published for tracking. Exceptions from the task still reach the caller. Failures inside the
 * logging step are caught and logged instead.
 */
namespace Lornetec.ExceptionHandling
{
  using System;
  using System.Diagnostics;
  using System.Threading.Tasks;
  using Lornetec.Utilities.NetStandard.Extensions;


  public static class TaskTrackingExtensions
  {
    public static async Task WithTracking(this Task task, TrackingContext context)
    {
      // Timing starts when WithTracking is called, not when the task started, so work done before
      // the wrap is not counted.
      Stopwatch stopwatch = Stopwatch.StartNew();
      try
      {
        await task.ConfigureAwait(false);
      }
      finally
      {
        // Runs in finally, after the await has ended, so the status read here is final.
        LogPreviousTask(context, task.Status, stopwatch.Elapsed);
      }
    }


    public static async Task<T> WithTracking<T>(this Task<T> task, TrackingContext context)
    {
      Stopwatch stopwatch = Stopwatch.StartNew();
      try
      {
        return await task.ConfigureAwait(false);
      }
      finally
      {
        LogPreviousTask(context, task.Status, stopwatch.Elapsed);
      }
    }

    private static void LogPreviousTask(TrackingContext context, TaskStatus status, TimeSpan elapsed)
    {
      try
      {
        LoggingDto loggingDto = context.LoggingDtoFactory(status, elapsed);
        // With an empty message only the info log is skipped; the DTO is still published.
        if (!loggingDto.FriendlyMessage.IsNullOrEmpty())
        {
          context.Log.Info(loggingDto.FriendlyMessage);
        }

        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
      }
      catch (Exception exception)
      {
        context.Log.Error("An exception occured during logging", exception);
      }
    }
  }
}
