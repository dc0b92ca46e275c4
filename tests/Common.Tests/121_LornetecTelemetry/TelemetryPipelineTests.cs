/*
 * TelemetryPipeline looks each event up in its catalogue and checks its switch. It then sanitises
 * the event with a secret it asks for only when needed, adds the common properties, stores the
 * result in Recent, hands it to the sink and raises Sent. A sink that throws does not stop it.
 * FanOut and Deferred are sinks built from other sinks.
 */
using System;
using System.Collections.Generic;
using Lornetec.Telemetry;
using Xunit;

namespace Lornetec.Common.Tests;

public class TelemetryPipelineTests
{
    /// <summary>
    /// The event is recorded before the optional throw, so a failing sink still shows it was
    /// offered.
    /// </summary>
    private sealed class Collecting : ITelemetrySender
    {
        public List<SentTelemetry> Received { get; } = new();

        public bool Throw { get; set; }

        public void Send(SentTelemetry telemetry)
        {
            Received.Add(telemetry);
            if (Throw)
                throw new InvalidOperationException("backend down");
        }
    }

    /// <summary>
    /// "Compared" is a Usage event with one declared count, "pages". The error event uses the spec
    /// for area "compare".
    /// </summary>
    private static readonly Dictionary<string, TelemetryEventSpec> Catalogue = new()
    {
        ["Compared"] = new TelemetryEventSpec("Compared", TelemetrySwitch.Usage, [TelemetryProperty.Count("pages")]),
        [ErrorTelemetry.EventName] = ErrorTelemetry.Spec("compare"),
    };

    [Fact]
    public void Send_ShapesStampsRecordsAndForwardsACataloguedEvent()
    {
        var sink = new Collecting();
        var pipeline = new TelemetryPipeline(Catalogue, sink, _ => true, TimeProvider.System);
        var raised = 0;
        pipeline.Sent += () => raised++;

        // "file" is not declared, so it is dropped. "session" is added by the common callback and
        // kept even though the spec does not list it.
        pipeline.Send(TelemetryEvent.Of("Compared", ("pages", 12), ("file", "x.docx")), () => new byte[32],
            common => common["session"] = "s1");

        var sent = Assert.Single(sink.Received);
        Assert.Equal(new Dictionary<string, string> { ["pages"] = "12", ["session"] = "s1" }, sent.Properties);
        // Recent holds the very object that was sent.
        Assert.Same(sent, Assert.Single(pipeline.Recent));
        Assert.Equal(1, raised);
    }

    [Fact]
    public void Send_IgnoresUnknownEventsAndSwitchedOffStreamsWithoutAskingForTheSecret()
    {
        var sink = new Collecting();
        // Only the Errors stream is on, so the Usage event "Compared" is dropped just like an
        // unknown name.
        var pipeline = new TelemetryPipeline(Catalogue, sink, stream => stream == TelemetrySwitch.Errors, TimeProvider.System);
        // The test fails if either dropped event asks for the secret.
        Func<byte[]> secret = () => throw new InvalidOperationException("secret asked for");

        pipeline.Send(TelemetryEvent.Of("Unknown"), secret, _ => { });
        pipeline.Send(TelemetryEvent.Of("Compared", ("pages", 1)), secret, _ => { });

        Assert.Empty(sink.Received);
        Assert.Empty(pipeline.Recent);
        Assert.False(pipeline.IsOn(TelemetrySwitch.Usage));
    }

    [Fact]
    public void Send_KeepsTheNewestFiftyAndASinkFailureDoesNotEscape()
    {
        var sink = new Collecting { Throw = true };
        var pipeline = new TelemetryPipeline(Catalogue, sink, _ => true, TimeProvider.System);

        // The sink throws on every one of the 60 sends. None of those failures escapes Send, and
        // each event is still kept in Recent.
        for (var i = 0; i < 60; i++)
            pipeline.Send(TelemetryEvent.Of("Compared", ("pages", i)), () => new byte[32], _ => { });

        Assert.Equal(TelemetryPipeline.RecentLimit, pipeline.Recent.Count);
        // Recent is newest first. With a limit of 50, entry 0 is 59 and the last entry is 10, so 0
        // to 9 were dropped.
        Assert.Equal("59", pipeline.Recent[0].Properties["pages"]);
        Assert.Equal("10", pipeline.Recent[^1].Properties["pages"]);
    }

    [Fact]
    public void FanOut_OffersTheEventToEverySinkEvenAfterOneThrows()
    {
        var failing = new Collecting { Throw = true };
        var healthy = new Collecting();
        var telemetry = new SentTelemetry("Compared", DateTimeOffset.UtcNow, new Dictionary<string, string>());

        // FanOut still reaches the healthy sink after the failing one throws.
        new FanOut(failing, healthy).Send(telemetry);

        Assert.Single(failing.Received);
        Assert.Same(telemetry, Assert.Single(healthy.Received));
    }

    [Fact]
    public void Deferred_ResolvingToNothingSendsNothing()
    {
        var sink = new Collecting();
        var telemetry = new SentTelemetry("Compared", DateTimeOffset.UtcNow, new Dictionary<string, string>());

        // Deferred picks a sink for each event. When the pick is null, nothing is sent.
        new Deferred(_ => null).Send(telemetry);
        new Deferred(t => t.Name == "Compared" ? sink : null).Send(telemetry);

        Assert.Single(sink.Received);
    }
}
