using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint;

/// <summary>
/// Interface for SharePoint response.
/// </summary>
public interface ISharePointResponse
{
	/// <summary>
	/// Gets whether there was a successful operation.
	/// </summary>
	bool Succeeded { get; }
}
