/*
 * AppInsightsSender turns a SentTelemetry into one EventTelemetry and writes it to the channel it
 * is given. Here that channel is CapturingChannel, which keeps each item for the test to read.
 */
using System;
using System.Collections.Generic;
using Lornetec.Telemetry;
using Microsoft.ApplicationInsights.DataContracts;
using Xunit;

namespace Lornetec.Common.Tests;

public class AppInsightsSenderTests
{
    [Fact]
    public void Send_TracksTheEventWithTheInstallIdAsTheOnlyIdentity()
    {
        var channel = new CapturingChannel();
        var sender = new AppInsightsSender("InstrumentationKey=00000000-0000-0000-0000-000000000000", "Compare",
            "install-1", "1.2.3", channel);

        sender.Send(new SentTelemetry("Compared", DateTimeOffset.UtcNow, new Dictionary<string, string> { ["pages"] = "3" }));
        sender.Dispose();

        var tracked = Assert.IsType<EventTelemetry>(Assert.Single(channel.Items));
        Assert.Equal("Compared", tracked.Name);
        Assert.Equal("3", tracked.Properties["pages"]);
        // The install id is both the user id and the role instance. There is no authenticated
        // user, and the IP is fixed at 0.0.0.0.
        Assert.Equal("install-1", tracked.Context.User.Id);
        Assert.Equal("install-1", tracked.Context.Cloud.RoleInstance);
        Assert.Null(tracked.Context.User.AuthenticatedUserId);
        Assert.Equal("0.0.0.0", tracked.Context.Location.Ip);
    }
}
