using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Successful resolve: the resolved drive item plus the home account that
/// won resolution.
/// </summary>
public readonly record struct ShareResolveResult(DriveItem Item, string RoutedHomeAccountId);
