/*
 * Checks the monitoring rules. ThresholdUtils decides from a level name which message levels are
 * dropped, and KnownMonitorKeys recognises monitor names. TrackContext follows a set-once,
 * unset-to-reset lifecycle that also governs metrics and reported events. The metadata resolvers
 * build session, operation and user ids from a context, and TrackMetadataResolver picks the
 * comparison or export form by what the context holds.
 */
using System;
using Lornetec.Monitoring;
using Lornetec.Monitoring.Metadata;
using AssertionFailedException = Lornetec.Utilities.NetStandard.Diagnostics.AssertionFailedException;
using ExecutionFlags = Lornetec.Utilities.NetStandard.Diagnostics.ExecutionFlags;
using Xunit;

namespace Lornetec.Common.Tests;

public class MonitoringRulesTests
{
    /// <summary>
    /// Calls Set once on a fresh context; a second Set on the result throws until Unset is called.
    /// </summary>
    private static TrackContext SetContext(params (string, string)[] properties)
    {
        var context = new TrackContext();
        context.Set(properties);
        return context;
    }

    /// <summary>
    /// Read row by row: "Off" drops even Fatal; "Debug" keeps All; "Warning" drops Info and keeps
    /// Error; an empty name drops Debug, while null keeps Info.
    /// </summary>
    [Theory]
    [InlineData("Off", MonitoringMsgLevel.Fatal, true)]
    [InlineData("Debug", MonitoringMsgLevel.All, false)]
    [InlineData("Warning", MonitoringMsgLevel.Info, true)]
    [InlineData("Warning", MonitoringMsgLevel.Error, false)]
    [InlineData("", MonitoringMsgLevel.Debug, true)]
    [InlineData(null, MonitoringMsgLevel.Info, false)]
    public void ShouldIgnore_DropsLevelsBelowTheConfiguredThreshold(string threshold, MonitoringMsgLevel level, bool ignored) =>
        Assert.Equal(ignored, ThresholdUtils.ShouldIgnore(threshold, level));

    [Fact]
    public void ResolveThreshold_IsCaseSensitiveAndRejectsUnknownNames()
    {
        // "warning" differs from "Warning" only in case and is still refused, as is the unknown
        // "Verbose".
        Assert.Throws<ArgumentException>(() => ThresholdUtils.ResolveThreshold("warning"));
        Assert.Throws<ArgumentException>(() => ThresholdUtils.ResolveThreshold("Verbose"));
    }

    [Theory]
    [InlineData("sentry", true)]
    [InlineData("AppInsights", true)]
    [InlineData("datadog", false)]
    public void KnownMonitorKeys_MatchIgnoringCase(string key, bool known) =>
        Assert.Equal(known, KnownMonitorKeys.IsKnownKey(key));

    [Fact]
    public void TrackContext_CanBeSetOnlyOnceUntilUnset()
    {
        var context = SetContext(("Identifier", "cmp-1"), ("AccountIdentifier", "acc-1"));

        // Setting again without Unset throws even when the account is unchanged.
        Assert.Throws<InvalidOperationException>(() => context.Set(new[] { ("Identifier", "cmp-2"), ("AccountIdentifier", "acc-1") }));

        context.Unset();
        context.Set(new[] { ("Identifier", "cmp-2"), ("AccountIdentifier", "acc-2") });
        Assert.Equal("cmp-2", context.ComparisonId);
        Assert.Equal("acc-2", context.AccountId);
    }

    [Fact]
    public void TrackContext_SetRequiresAnAccountIdentifier()
    {
        // Assertions are switched on so the missing AccountIdentifier surfaces as an
        // AssertionFailedException.
        ExecutionFlags.Overwrite(runAsserts: true, runDebugMethods: false);

        Assert.Throws<AssertionFailedException>(() => SetContext(("Identifier", "cmp-1")));
    }

    [Fact]
    public void TrackContext_MetricsAreIgnoredWhileUnsetAndTheAttemptDefaultsToOne()
    {
        var context = new TrackContext();
        // Before Set, metric updates are dropped, so the attempt number stays at its default of 1.
        context.UpdateMetrics(("AttemptNumber", 3));
        Assert.Empty(context.Metrics);
        Assert.Equal(1, context.CurrentAttemptNumber);

        context.Set(new[] { ("Identifier", "cmp-1"), ("AccountIdentifier", "acc-1") });
        // The attempt is passed as a double, 2d, and still reads back as the integer 2.
        context.UpdateMetrics(("AttemptNumber", 2d));
        Assert.Equal(2, context.CurrentAttemptNumber);

        // Properties is a copy: writing to it leaves the context as it was.
        context.Properties["Identifier"] = "changed";
        Assert.Equal("cmp-1", context.ComparisonId);
    }

    [Fact]
    public void TrackContext_ReportedEventsSurviveUntilUnset()
    {
        var context = new TrackContext();
        // Events can be marked before Set, and they stay marked until Unset clears them.
        context.MarkTrackEvent(MonitoringEvents.ComparisonFailed);
        Assert.True(context.HasTrackEventBeenReported(MonitoringEvents.ComparisonFailed));

        context.Set(new[] { ("Identifier", "cmp-1"), ("AccountIdentifier", "acc-1") });
        context.Unset();
        Assert.False(context.HasTrackEventBeenReported(MonitoringEvents.ComparisonFailed));
    }

    [Fact]
    public void ComparisonResolver_AddsTheAttemptToTheOperationId()
    {
        var context = SetContext((MonitoringProperties.ComparisonId, "abc"), (MonitoringProperties.AccountId, "acc"));
        context.UpdateMetrics((MonitoringMetrics.AttemptNumber, 2));

        var metadata = new ComparisonTrackMetadataResolver(context).GetMetadata();

        Assert.Equal("abc", metadata.SessionId);
        // The operation id is the comparison id, a dash and the attempt: "abc" and 2 give "abc-2".
        Assert.Equal("abc-2", metadata.OperationId);
        Assert.Equal("acc", metadata.UserId);
    }

    [Fact]
    public void DeleteAndExportResolvers_UseTheirOwnIds()
    {
        var context = SetContext((MonitoringProperties.ComparisonId, "abc"), (MonitoringProperties.AccountId, "acc"),
            (MonitoringProperties.ExportId, "exp-7"));

        var deletion = new DeleteTrackMetadataResolver(context).GetMetadata();
        var export = new ExportTrackMetadataResolver(context).GetMetadata();

        // The delete resolver appends "-delete" to the comparison id for both session and
        // operation ids.
        Assert.Equal("abc-delete", deletion.SessionId);
        Assert.Equal("abc-delete", deletion.OperationId);
        // The export resolver uses the export id for both ids, but still takes the user from the
        // account id.
        Assert.Equal("exp-7", export.SessionId);
        Assert.Equal("exp-7", export.OperationId);
        Assert.Equal("acc", export.UserId);
        // With no comparison id the suffix stands alone: "-delete".
        Assert.Equal("-delete", new DeleteTrackMetadataResolver(new TrackContext()).GetMetadata().SessionId);
    }

    [Fact]
    public void TrackMetadataResolver_PicksTheResolverForWhatTheContextHolds()
    {
        var comparison = SetContext((MonitoringProperties.ComparisonId, "abc"), (MonitoringProperties.AccountId, "acc"));
        var export = SetContext((MonitoringProperties.ComparisonId, "abc"), (MonitoringProperties.AccountId, "acc"),
            (MonitoringProperties.ExportId, "exp-7"));

        // Without an export id the comparison form is used, with the default attempt 1 giving
        // "abc-1"; with one, the export id wins.
        Assert.Equal("abc-1", new TrackMetadataResolver(comparison).GetMetadata().OperationId);
        Assert.Equal("exp-7", new TrackMetadataResolver(export).GetMetadata().OperationId);

        // An empty context gives null for all three ids instead of empty strings or a thrown
        // exception.
        var none = new TrackMetadataResolver(new TrackContext()).GetMetadata();
        Assert.Null(none.SessionId);
        Assert.Null(none.OperationId);
        Assert.Null(none.UserId);
    }
}
