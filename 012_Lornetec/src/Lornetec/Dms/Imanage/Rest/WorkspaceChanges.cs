using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Rest;

/// <summary>
/// Details of changes to workspaces we care about since a given reference point.
/// </summary>
/// <param name="Workspaces">List of changes workspaces.</param>
/// <param name="Overflow">Whether there are more changes than could fit in the results.
/// May happen when the previous sync is too long ago.
/// Meaning the caller should incrementally request additional changes until all are delivered.</param>
public sealed record WorkspaceChanges(WorkspaceInfo[] Workspaces, bool Overflow);
