using System.Collections.Generic;
using Microsoft.ApplicationInsights.Channel;

namespace Lornetec.Common.Tests;

/// <summary>An Application Insights channel that keeps what it is sent, for the test to read.</summary>
internal sealed class CapturingChannel : ITelemetryChannel
{
    public List<ITelemetry> Items { get; } = new();

    public bool? DeveloperMode { get; set; }

    public string EndpointAddress { get; set; } = "";

    public void Send(ITelemetry item) => Items.Add(item);

    public void Flush()
    {
    }

    public void Dispose()
    {
    }
}
