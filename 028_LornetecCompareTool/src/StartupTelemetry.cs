using Lornetec.AppInsights;
using Lornetec.ExceptionHandling;
using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool
{
    /// <summary>
    /// Per-step startup diagnostics: records how long each startup step took and whether it succeeded, then flushes
    /// the accumulated records to Application Insights as custom events once the telemetry client is wired
    /// up.
    /// </summary>
    internal static class StartupTelemetry
    {
        private static readonly object SyncRoot = new object();
        private static readonly List<StartupStepResult> Steps = new List<StartupStepResult>();
        /// <summary>
        /// Once set, later Add calls are discarded and later flushes do nothing, so each step is
        /// sent at most once.
        /// </summary>
        private static bool Flushed;

        public static void Add(string name, double durationMs, bool success, Exception ex = null)
        {
            // Steps can be recorded from several threads while a flush is in progress, so both
            // methods take the same lock.
            lock (SyncRoot)
            {
                if (Flushed)
                    return; // ignore late records - the events have already been sent

                Steps.Add(new StartupStepResult
                {
                    Name = name,
                    DurationMs = durationMs,
                    Success = success,
                    ErrorType = ex?.GetType().Name,
                });
            }
        }

        /// <summary>
        /// Sends each accumulated step as a custom event and marks telemetry as flushed; safe to call more
        /// than once (subsequent calls are no-ops). Does nothing while
        /// <see cref="TelemetryClientProvider.IsActive"/> is false.
        /// </summary>
        public static void FlushToTelemetry()
        {
            lock (SyncRoot)
            {
                // An empty list leaves Flushed false, so steps added later can still be sent by a
                // later call.
                if (Flushed || Steps.Count == 0)
                    return;

                // When inactive, records are kept rather than dropped, so a later flush after
                // activation can still send them.
                if (!TelemetryClientProvider.IsActive)
                    return;

                foreach (var step in Steps)
                {
                    var dto = LoggingDtoBuilder.BuildForStartupStep(step.Name, step.Success, step.DurationMs, step.ErrorType);
                    TrackInsightsPubSub.Instance.TrackCustomRequest(dto);
                }

                // Set only after every event has been queued; if a send throws, Flushed stays
                // false and a retry resends every step.
                Flushed = true;
            }
        }
    }
}
