/*
 * Covers SentrySender. Create gives null for anything that is not a usable DSN. Describe rebuilds
 * a SentryEvent, including its exception chain and stack frames, from the flat properties of an
 * error telemetry event. Scrub copies only listed fields onto the install id. Send passes on error
 * events only, and a transport that throws when called shows that nothing else goes out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Telemetry;
using Sentry;
using Xunit;

namespace Lornetec.Common.Tests;

public class SentrySenderTests
{
    private const string Dsn = "https://key@sentry.example.invalid/1";

    /// <summary>
    /// Rejected inputs: null, blank, text that is not a URI, a DSN with no key before '@', and a
    /// scheme other than https.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("  ")]
    [InlineData("not a dsn")]
    [InlineData("https://sentry.example.invalid/1")]
    [InlineData("ftp://key@sentry.example.invalid/1")]
    public void Create_RefusesAnythingThatIsNotADsn(string? dsn) =>
        Assert.Null(SentrySender.Create(dsn, "Compare", "install", "stable", "1.0"));

    [Fact]
    public void Describe_BuildsTheExceptionChainInnermostFirstAndTagsTheRest()
    {
        var sender = new SentrySender(Dsn, "Compare", "install-1", "stable", "1.0");
        var telemetry = new SentTelemetry(ErrorTelemetry.EventName, DateTimeOffset.UtcNow, new Dictionary<string, string>
        {
            ["type"] = "System.AggregateException",
            ["inner"] = "System.IO.IOException|System.Net.Sockets.SocketException",
            ["frames"] = "Lornetec.Jobs.Runner.Run|Lornetec.Jobs.Job.Execute",
            ["area"] = "compare",
            ["handled"] = "true",
        });

        var sentryEvent = sender.Describe(telemetry);

        var exceptions = sentryEvent.SentryExceptions!.ToList();
        // Trace: "inner" lists IOException then SocketException. Describe turns the chain around,
        // so SocketException comes first and the outer type AggregateException comes last.
        Assert.Equal(new[] { "System.Net.Sockets.SocketException", "System.IO.IOException", "System.AggregateException" },
            exceptions.Select(e => e.Type));
        // "handled" = "true" is applied to every exception in the chain.
        Assert.All(exceptions, e => Assert.True(e.Mechanism!.Handled));
        // Frames go on the outermost exception. The "frames" string is reversed, so Job.Execute
        // becomes frames[0], and each name is split at its last dot into module and function.
        var frames = exceptions[^1].Stacktrace!.Frames;
        Assert.Equal("Lornetec.Jobs.Job", frames[0].Module);
        Assert.Equal("Run", frames[1].Function);
        // The fingerprint is the type plus the raw frames string, so events with the same type and
        // frames are grouped.
        Assert.Equal(new[] { "System.AggregateException", "Lornetec.Jobs.Runner.Run|Lornetec.Jobs.Job.Execute" }, sentryEvent.Fingerprint);
        Assert.Equal("compare", sentryEvent.Tags["area"]);
        // Properties used to build the exception structure do not also appear as tags. Others,
        // such as "area", do.
        Assert.False(sentryEvent.Tags.ContainsKey("frames"));
        Assert.False(sentryEvent.Tags.ContainsKey("type"));
    }

    [Fact]
    public void Scrub_KeepsOnlyTheListedFieldsWithTheInstallIdAsUser()
    {
        var original = new SentryEvent { Message = "C:\\private\\file.docx", Level = SentryLevel.Error, Release = "Compare@1.0" };
        original.SetTag("area", "compare");
        original.SetExtra("path", "C:\\private");

        var scrubbed = SentrySender.Scrub(original, "install-1");

        // The message and the extras are dropped. Tags and the release are kept, and the install
        // id is both the user id and the server name.
        Assert.Null(scrubbed.Message);
        Assert.Empty(scrubbed.Extra);
        Assert.Equal("install-1", scrubbed.User.Id);
        Assert.Equal("install-1", scrubbed.ServerName);
        Assert.Equal("Compare@1.0", scrubbed.Release);
        Assert.Equal("compare", scrubbed.Tags["area"]);
    }

    [Fact]
    public void Send_IgnoresEventsOtherThanErrors()
    {
        // If Send passed this non-error event on, Called would be true.
        var transport = new FailingTransport();
        var sender = new SentrySender(Dsn, "Compare", "install-1", "stable", "1.0", transport);

        sender.Send(new SentTelemetry("Compared", DateTimeOffset.UtcNow, new Dictionary<string, string>()));
        sender.Dispose();

        Assert.False(transport.Called);
    }

    private sealed class FailingTransport : Sentry.Extensibility.ITransport
    {
        /// <summary>
        /// Set on entry, before the throw, so a call is recorded even though it fails.
        /// </summary>
        public bool Called;

        public System.Threading.Tasks.Task SendEnvelopeAsync(Sentry.Protocol.Envelopes.Envelope envelope,
            System.Threading.CancellationToken cancellationToken = default)
        {
            Called = true;
            throw new InvalidOperationException("nothing should be sent");
        }
    }
}
