using System.Text.Json;
using System.Text.Json.Serialization;
using Lornetec.Dms.SharePoint.Resolution;

namespace Lornetec.Dms.SharePoint.Telemetry;

/// <summary>
/// On-demand diagnostics collector for troubleshooting end-user issues.
/// Produces a structured JSON blob the user can paste into a bug report.
/// </summary>
public interface IDiagnosticsService
{
	/// <summary>
	/// Generates a diagnostic dump as JSON.
	/// </summary>
	/// <param name="ct">The token to monitor cancellation requests.</param>
	/// <returns>A JSON string containing diagnostic information.</returns>
	Task<string> DumpAsJsonAsync(CancellationToken ct);
}
