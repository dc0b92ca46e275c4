/*
 * Bundles the logger and the factory that WithTracking uses to turn a task's final status and
 * elapsed time into a LoggingDto.
 */
namespace Lornetec.ExceptionHandling
{
  using System;
  using System.Threading.Tasks;
  using log4net;


  public record TrackingContext(ILog Log,
                                Func<TaskStatus, TimeSpan, LoggingDto> LoggingDtoFactory);
}
