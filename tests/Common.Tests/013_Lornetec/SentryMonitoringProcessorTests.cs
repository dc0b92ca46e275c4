/*
 * Checks how the Sentry monitoring processor handles its configured threshold string, first with a
 * level name it cannot parse and then with "Off". Each test builds its own processor from a config
 * object and calls the capture methods directly.
 */
using System;
using Lornetec.Monitoring;
using Lornetec.SentryClient;
using Xunit;

namespace Lornetec.Common.Tests;

public class SentryMonitoringProcessorTests
{
    [Fact]
    public void ABadThresholdIsLoggedForMessagesButReachesTheCallerForExceptions()
    {
        // "Verbose" is not a level name the threshold parse accepts, as the ArgumentException
        // expected below shows.
        var processor = new SentryMonitoringProcessor(new SentryConfig { threshold = "Verbose" });

        // Messages check the threshold inside their try block.
        processor.CaptureMessage("hello", MonitoringMsgLevel.Error);

        // Exceptions check it before their try block, so Enum.Parse's failure escapes.
        Assert.Throws<ArgumentException>(() => processor.CaptureException(new InvalidOperationException("boom")));
    }

    [Fact]
    public void AnOffThresholdDropsEventsWithoutStartingTheSdk()
    {
        var processor = new SentryMonitoringProcessor(new SentryConfig { threshold = "Off", sentryDsn = "not a dsn" });

        processor.CaptureMessage("hello", MonitoringMsgLevel.Fatal);
        processor.CaptureException(new OutOfMemoryException());
        processor.CaptureRequest(new RequestData("r", DateTimeOffset.UtcNow, TimeSpan.Zero, "200", true));

        // IsEnabled is global SDK state, so this assertion holds only if nothing else in the same
        // test run has started the SDK.
        Assert.False(Sentry.SentrySdk.IsEnabled);
    }
}
