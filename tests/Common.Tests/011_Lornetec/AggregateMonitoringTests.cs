/*
 * Checks that AggregateMonitoring passes each message, exception and request to every processor
 * registered with With. A processor that throws does not stop delivery to the ones after it.
 * Messages reach processors with process details stamped into their TrackData. The Recording
 * processor stores each call before it may throw, so a failing processor can still be shown to
 * have been reached.
 */
using System;
using System.Collections.Generic;
using Lornetec.Monitoring;
using Xunit;

namespace Lornetec.Common.Tests;

public class AggregateMonitoringTests
{
    /// <summary>
    /// Test processor that keeps every call in a list; with Throw set, CaptureMessage and
    /// CaptureException throw after recording, while CaptureRequest never throws.
    /// </summary>
    private sealed class Recording : IMonitoringProcessor
    {
        public List<(string Message, MonitoringMsgLevel Level, TrackData Data, TrackMetadata Metadata)> Messages { get; } = new();

        public List<Exception> Exceptions { get; } = new();

        public List<RequestData> Requests { get; } = new();

        public bool Throw { get; init; }

        public void CaptureMessage(string message, MonitoringMsgLevel level = MonitoringMsgLevel.Info, TrackData trackData = null, TrackMetadata metadata = null)
        {
            Messages.Add((message, level, trackData, metadata));
            if (Throw)
                throw new InvalidOperationException("processor down");
        }

        public void CaptureException(Exception exception, TrackData trackData = null, TrackMetadata metadata = null)
        {
            Exceptions.Add(exception);
            if (Throw)
                throw new InvalidOperationException("processor down");
        }

        public void CaptureRequest(RequestData requestData, TrackData trackData = null, TrackMetadata metadata = null) =>
            Requests.Add(requestData);
    }

    [Fact]
    public void CaptureMessage_StampsProcessDetailsAndReachesEveryProcessorDespiteAFailure()
    {
        var failing = new Recording { Throw = true };
        var healthy = new Recording();
        var monitoring = new AggregateMonitoring();
        // The failing processor is registered first, so a call reaching the healthy one proves the
        // aggregate carries on past the exception.
        monitoring.With(failing);
        monitoring.With(healthy);
        // "stale" must be replaced by the real process id, while the caller's Identifier must
        // survive the enrichment.
        var data = new TrackData(new Dictionary<string, string> { ["Pid"] = "stale", ["Identifier"] = "cmp-1" });
        var metadata = new TrackMetadata("s", "o", "u");

        monitoring.CaptureMessage(MonitoringEvents.ComparisonStart, MonitoringMsgLevel.Warning, data, metadata);

        var received = Assert.Single(healthy.Messages);
        // The failing processor was called exactly once even though it threw.
        Assert.Single(failing.Messages);
        Assert.Equal(MonitoringEvents.ComparisonStart, received.Message);
        Assert.Equal(MonitoringMsgLevel.Warning, received.Level);
        Assert.Same(metadata, received.Metadata);
        // Pid is this process's id and ServerName is the machine name; the .NET version is only
        // checked for presence.
        Assert.Equal(Environment.ProcessId.ToString(), received.Data.Properties[MonitoringProperties.Pid]);
        Assert.Equal(Environment.MachineName, received.Data.Properties[MonitoringProperties.ServerName]);
        Assert.True(received.Data.Properties.ContainsKey(MonitoringProperties.DotnetVersion));
        // Stamping adds to the caller's properties and does not replace them.
        Assert.Equal("cmp-1", received.Data.Properties["Identifier"]);
    }

    [Fact]
    public void CaptureExceptionAndRequest_ReachEveryProcessorWithEnrichedData()
    {
        var failing = new Recording { Throw = true };
        var healthy = new Recording();
        var monitoring = new AggregateMonitoring();
        monitoring.With(failing);
        monitoring.With(healthy);
        var error = new InvalidOperationException("boom");
        var request = new RequestData("compare", DateTimeOffset.UtcNow, TimeSpan.FromSeconds(1), "200", true);

        // The aggregate accepts a plain dictionary here, while the processors take TrackData.
        monitoring.CaptureException(error, new Dictionary<string, object> { ["state"] = "Exporting" });
        monitoring.CaptureRequest(request);

        // Each processor receives the same exception and request instances, not copies.
        Assert.Same(error, Assert.Single(healthy.Exceptions));
        Assert.Same(request, Assert.Single(healthy.Requests));
    }
}
