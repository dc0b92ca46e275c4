/*
 * Terminates every path chain; as the empty path, it lists no IDs.
 */
namespace Lornetec.Sweeper.Engine.Reports;

using System;
using System.Collections.Generic;

public sealed record ResourceRoot : ResourcePath
{
    /// <inheritdoc/>
    public override IReadOnlyList<ResourceId> ToList() => Array.Empty<ResourceId>();
}
