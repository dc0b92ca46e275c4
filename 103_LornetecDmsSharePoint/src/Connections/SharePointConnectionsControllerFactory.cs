using System.Collections.Concurrent;
using System.Threading.Channels;
using Lornetec.Dms.SharePoint.Discovery;
using Lornetec.Dms.SharePoint.Telemetry;
using Lornetec.Identity;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;

namespace Lornetec.Dms.SharePoint.Connections;

/// <summary>
/// Delegate factory for <see cref="SharePointConnectionsController"/>.
/// </summary>
public delegate SharePointConnectionsController SharePointConnectionsControllerFactory(
	Action<string> pushState,
	Func<nint> resolveParentHwnd);
