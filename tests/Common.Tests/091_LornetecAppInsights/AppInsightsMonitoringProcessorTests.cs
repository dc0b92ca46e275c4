/*
 * AppInsightsMonitoringProcessor is tested by taking its private TelemetryConfiguration through
 * reflection and swapping in a CapturingChannel, so each tracked item lands in a list. The tests
 * cover threshold filtering and how fixed tags, caller properties and extras merge. They check
 * that exceptions and requests are sent whatever the threshold, and that per-call metadata stays
 * separate under concurrent captures. The last two tests touch the static TelemetryClientProvider,
 * so each one puts back the state it changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.AppInsights;
using Lornetec.Monitoring;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Xunit;

namespace Lornetec.Common.Tests;

public class AppInsightsMonitoringProcessorTests
{
    /// <summary>
    /// The field is read by its private name "_telemetryConfiguration"; renaming it breaks every
    /// test here.
    /// </summary>
    private static (AppInsightsMonitoringProcessor, CapturingChannel) Create(string threshold)
    {
        var processor = new AppInsightsMonitoringProcessor(new AppInsightsConfig
        {
            instrumentationKey = "00000000-0000-0000-0000-000000000000",
            productName = "Compare",
            componentName = "Worker",
            threshold = threshold,
        });
        // The processor builds its own configuration; its channel is swapped for one the test can read.
        var configuration = (TelemetryConfiguration)typeof(AppInsightsMonitoringProcessor)
            .GetField("_telemetryConfiguration", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(processor)!;
        var channel = new CapturingChannel();
        // The channel is replaced before any capture, so every item sent lands in the list.
        configuration.TelemetryChannel = channel;
        return (processor, channel);
    }

    [Fact]
    public void CaptureMessage_DropsLevelsBelowTheThreshold()
    {
        var (processor, channel) = Create("Warning");

        // Info is below the Warning threshold, so nothing is sent.
        processor.CaptureMessage("quiet", MonitoringMsgLevel.Info);

        Assert.Empty(channel.Items);
    }

    [Fact]
    public void CaptureMessage_FixedTagsOverrideCallerPropertiesAndExtrasOverrideEverything()
    {
        var (processor, channel) = Create("Info");
        // The extras say "Environment" must come from the extras and that a null extra becomes an
        // empty string.
        var data = new TrackData(
            new Dictionary<string, string> { ["ProductName"] = "caller", ["Identifier"] = "cmp-1" },
            new Dictionary<string, double> { ["PagesCountSum"] = 12 },
            new Dictionary<string, object> { ["Environment"] = "from-extra", ["CurrentState"] = null });

        // The metadata is given as session, operation and user ids, as the concurrency test below
        // confirms.
        processor.CaptureMessage(MonitoringEvents.ComparisonSuccess, MonitoringMsgLevel.Warning, data,
            new TrackMetadata("cmp-1", "cmp-1-2", "acc"));

        var tracked = Assert.IsType<EventTelemetry>(Assert.Single(channel.Items));
        Assert.Equal("Compare", tracked.Properties["ProductName"]);
        Assert.Equal("cmp-1", tracked.Properties["Identifier"]);
        Assert.Equal("Warning", tracked.Properties["Level"]);
        Assert.Equal("from-extra", tracked.Properties["Environment"]);
        Assert.Equal("", tracked.Properties["CurrentState"]);
        Assert.Equal(TrivialVersionProvider.Version, tracked.Properties["Version"]);
        Assert.Equal(12, tracked.Metrics["PagesCountSum"]);
        Assert.Equal("cmp-1-2", tracked.Context.Operation.Id);
        Assert.Equal("acc", tracked.Context.User.Id);
    }

    [Fact]
    public void CaptureExceptionAndRequest_AreSentWhateverTheThreshold()
    {
        // The threshold is "Off", yet both calls below must still be sent.
        var (processor, channel) = Create("Off");

        processor.CaptureException(new InvalidOperationException("boom"));
        processor.CaptureRequest(new RequestData("compare", DateTimeOffset.UtcNow, TimeSpan.FromSeconds(2), "500", false));

        var exception = Assert.IsType<ExceptionTelemetry>(channel.Items[0]);
        // The problem id starts with the exception type name and its message, separated by "|".
        Assert.StartsWith("InvalidOperationException|boom|", exception.ProblemId);
        // Exceptions and requests are both tagged "Error". The request's status "500" becomes
        // Success false.
        Assert.Equal("Error", exception.Properties["Level"]);
        var request = Assert.IsType<RequestTelemetry>(channel.Items[1]);
        Assert.Equal("Error", request.Properties["Level"]);
        Assert.False(request.Success);
    }

    [Fact]
    public async Task ConcurrentCaptures_EachRecordKeepsItsOwnCallersMetadata()
    {
        var (processor, channel) = Create("Info");
        var properties = new BlockingProperties { ["Identifier"] = "cmp-a" };

        // The request stops while its properties are read, after its metadata has been applied.
        var request = Task.Run(() => processor.CaptureRequest(
            new RequestData("compare", DateTimeOffset.UtcNow, TimeSpan.FromSeconds(1), "200", true),
            new TrackData(properties), new TrackMetadata("session-a", "op-a", "user-a")));
        // This waits, for up to 10 seconds, until the request is paused reading its properties,
        // which happens after its metadata has been applied.
        Assert.True(properties.Entered.Wait(TimeSpan.FromSeconds(10)));
        var message = Task.Run(() => processor.CaptureMessage("other", MonitoringMsgLevel.Info, null,
            new TrackMetadata("session-b", "op-b", "user-b")));
        // The message gets up to 500 ms to run while the request is still paused. If metadata were
        // kept in shared state, the message's ids would overwrite the request's.
        await Task.WhenAny(message, Task.Delay(500));
        properties.Release.Set();
        await Task.WhenAll(request, message);

        var sentRequest = Assert.Single(channel.Items.OfType<RequestTelemetry>());
        Assert.Equal("session-a", sentRequest.Context.Session.Id);
        Assert.Equal("op-a", sentRequest.Context.Operation.Id);
        Assert.Equal("user-a", sentRequest.Context.User.Id);
        var sentEvent = Assert.Single(channel.Items.OfType<EventTelemetry>());
        Assert.Equal("session-b", sentEvent.Context.Session.Id);
    }

    /// <summary>
    /// Re-implementing IEnumerable explicitly means enumeration through that interface signals
    /// Entered and then blocks for up to 10 seconds on Release. A foreach over the concrete
    /// Dictionary type uses its own enumerator and does not block.
    /// </summary>
    private sealed class BlockingProperties : Dictionary<string, string>, IEnumerable<KeyValuePair<string, string>>
    {
        public ManualResetEventSlim Entered { get; } = new();
        public ManualResetEventSlim Release { get; } = new();

        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            Entered.Set();
            Release.Wait(TimeSpan.FromSeconds(10));
            // It returns the dictionary's own enumerator, so the contents read are unchanged.
            return GetEnumerator();
        }
    }

    [Fact]
    public void TelemetryBenchmark_ReportsElapsedTimeOnlyWhileTelemetryIsActive()
    {
        var reported = new List<TimeSpan>();
        // IsActive is static, so its previous value is restored in the finally block for other
        // tests.
        var wasActive = TelemetryClientProvider.IsActive;
        try
        {
            TelemetryClientProvider.IsActive = false;
            // Disposing the benchmark calls the callback with the elapsed time only while
            // telemetry is active.
            new TelemetryBenchmark(reported.Add).Dispose();
            Assert.Empty(reported);

            TelemetryClientProvider.IsActive = true;
            new TelemetryBenchmark(reported.Add).Dispose();
            Assert.Single(reported);
        }
        finally
        {
            TelemetryClientProvider.IsActive = wasActive;
        }
    }

    [Fact]
    public void TelemetryClientProvider_AnEmptyInstallIdReportsAsAnonymous()
    {
        TelemetryClientProvider.UseInstallId("");
        Assert.Equal("anonymous", TelemetryClientProvider.Current.Context.Cloud.RoleInstance);

        TelemetryClientProvider.UseInstallId("install-1");
        Assert.Equal("install-1", TelemetryClientProvider.Current.Context.Cloud.RoleInstance);
        // This resets the static provider so other tests do not see "install-1".
        TelemetryClientProvider.UseInstallId(null);
    }
}
