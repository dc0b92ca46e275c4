using System;
using System.Reflection;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using log4net;
using Newtonsoft.Json.Linq;
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Registers the admin profile command and query handlers on a transport host.
///
/// <para>
/// After an import or a reset to defaults, the profiles are pushed back to the page
/// so it reflects the change immediately.
/// </para>
/// <para>
/// Every handler body runs inside its own <c>try/catch</c>, so no throw escapes into
/// the transport's dispatch.
/// </para>
/// </summary>
internal sealed class MetadataAdminProfileHandlers
{
	private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

	private readonly AdminProfileWorkspace _workspace;
	private readonly System.Action _pushProfiles;

	public MetadataAdminProfileHandlers(AdminProfileWorkspace workspace, System.Action pushProfiles)
	{
		_workspace = workspace;
		_pushProfiles = pushProfiles;
	}

	/// <summary>
	/// Subscribes the shell's three profile command/query handlers on the
	/// shared transport host.
	/// </summary>
	public void Register(TransportHost transport)
	{
		// Import and export take the transport so they can report back to the page;
		// populateDefaults has no reply path.
		transport.OnCommand("profiles.import", payload => HandleImport(transport, payload));
		transport.OnCommand("profiles.populateDefaults", HandlePopulateDefaults);
		transport.OnQuery("profiles.export", (queryId, _) => HandleExport(transport, queryId));
	}

	private void HandleImport(TransportHost transport, JToken? payload)
	{
		try
		{
			var json = payload?["json"]?.ToString();
			// A payload without "json" is only logged; the page gets no importError event in this
			// case.
			if (json == null)
			{
				Log.Error("profiles.import payload missing 'json' field");
				return;
			}

			// The profiles are pushed only after Import returns, so a failed import leaves the
			// page showing its previous profiles.
			_workspace.Import(json);

			// Push the profiles so the UI reflects the import immediately.
			_pushProfiles();
		}
		catch (AdminProfileImportException ex)
		{
			Log.Warn($"profiles.import validation failed: {ex.Message}");
			// Validation failures reach the page as an event carrying the message; other failures
			// are only logged.
			transport.PushEvent("profiles.importError", new { message = ex.Message });
		}
		catch (System.Exception ex)
		{
			Log.Error("Failed to handle profiles.import", ex);
		}
	}

	private void HandlePopulateDefaults(JToken? _)
	{
		try
		{
			_workspace.PopulateWithDefaults();
			_pushProfiles();
		}
		catch (System.Exception ex)
		{
			Log.Error("Failed to handle profiles.populateDefaults", ex);
		}
	}

	private void HandleExport(TransportHost transport, string queryId)
	{
		try
		{
			transport.ResolveQuery(queryId, new { json = _workspace.Export() });
		}
		catch (System.Exception ex)
		{
			Log.Error("Failed to handle profiles.export", ex);
			// The query is always resolved or rejected, so the page's pending export request never
			// hangs.
			transport.RejectQuery(queryId, ex.Message);
		}
	}
}
