namespace Lornetec.Telemetry;

using log4net;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;

/// <summary>Sends each event to Application Insights. The install id serves as the role instance
/// and as the user, account and device identity. A failing backend must not disturb the
/// caller.</summary>
public sealed class AppInsightsSender : ITelemetrySender
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(AppInsightsSender));

    private readonly TelemetryConfiguration configuration;
    private readonly TelemetryClient client;

    /// <param name="connectionString">An Application Insights connection string.</param>
    public AppInsightsSender(string connectionString, string roleName, string installId, string version,
        ITelemetryChannel? channel = null)
    {
        this.configuration = new TelemetryConfiguration
        {
            ConnectionString = connectionString,
            TelemetryChannel = channel ?? new InMemoryChannel(),
        };
        this.client = new TelemetryClient(this.configuration);
        var context = this.client.Context;
        context.Cloud.RoleName = roleName;
        context.Cloud.RoleInstance = installId;
        context.User.Id = installId;
        context.User.AccountId = installId;
        // No signed-in identity is ever sent; the install id is the only identity on the event.
        context.User.AuthenticatedUserId = null;
        context.Device.Id = installId;
        context.Device.OperatingSystem = System.Environment.OSVersion.VersionString;
        context.Device.Type = "PC";
        context.Component.Version = version;
        // A fixed all-zero address goes on every event, so no real client address is placed in the
        // context.
        context.Location.Ip = "0.0.0.0";
        context.GetInternalContext().NodeName = installId;
    }

    public void Send(SentTelemetry telemetry)
    {
        try
        {
            // The client gets a dictionary of its own rather than the caller's property
            // collection.
            this.client.TrackEvent(telemetry.Name, new Dictionary<string, string>(telemetry.Properties));
        }
        catch (Exception caught)
        {
            // The event is dropped after the warning; nothing reaches the caller.
            Logger.Warn("Application Insights did not take " + telemetry.Name, caught);
        }
    }

    public void Dispose()
    {
        try
        {
            // One flush at exit: the channel ships what is queued.
            this.client.Flush();
        }
        catch (Exception caught)
        {
            Logger.Warn("Application Insights could not flush at exit", caught);
        }

        // The flush comes first, because the configuration owns the channel that does the
        // shipping.
        this.configuration.Dispose();
    }
}
