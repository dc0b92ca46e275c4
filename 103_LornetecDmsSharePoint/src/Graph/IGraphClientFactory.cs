using Lornetec.Identity;
using Microsoft.Graph;

namespace Lornetec.Dms.SharePoint.Graph;

/// <summary>
/// Creates Graph clients for an authenticated identity scope.
/// </summary>
public interface IGraphClientFactory
{
	/// <summary>
	/// Creates a Graph client for the given identity scope.
	/// </summary>
	Task<GraphServiceClient> CreateAsync(IdentityAuthContext ctx, CancellationToken ct);
}
