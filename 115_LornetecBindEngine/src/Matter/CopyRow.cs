using System;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// One row in a matter's copy register — a document copied into the matter.
/// </summary>
internal sealed record CopyRow(
    string Id,
    string MatterId,
    string Location,
    string Name,
    string Reference,
    DateTimeOffset LastChangedAt,
    bool Open,
    string? Summary = null);
