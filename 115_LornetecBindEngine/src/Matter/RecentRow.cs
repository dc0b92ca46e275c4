using System;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// One entry in the recently-opened-documents list.
/// </summary>
internal sealed record RecentRow(
    string Path,
    string Name,
    string Reference,
    DateTimeOffset LastOpenedAt,
    bool Pinned = false,
    string? Summary = null);
