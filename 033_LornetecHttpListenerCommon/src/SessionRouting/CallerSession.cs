using System.Runtime.Versioning;
using Microsoft.AspNetCore.Http;

namespace Lornetec.HttpListener.Common.SessionRouting;

/// <summary>Ways of telling which Windows session a request came from.</summary>
[SupportedOSPlatform("windows")]
public static class CallerSession
{
	/// <summary>
	/// The session of the process owning the client end of the request's TCP connection, looked
	/// up in the system TCP table. Null when there is no TCP peer (no remote address or port 0, as
	/// with an in-process test client) or the owner cannot be found.
	/// </summary>
	public static uint? FromTcpTable(HttpContext context)
	{
		var connection = context.Connection;
		if (connection.RemoteIpAddress is null || connection.RemotePort == 0)
			return null;

		return TcpSessionIdentifier.GetSessionIdForConnection(connection.RemoteIpAddress, connection.RemotePort);
	}
}
