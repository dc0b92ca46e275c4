using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Ipc.Resolvers;

namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

/// <summary>
///     Resolves a batch of clean tokens (IDs and/or absolute filesystem paths) received
///     on the IPC named pipe into staged files and a per-token failure list.
/// </summary>
public interface ICleanFileResolver
{
    /// <summary>Resolve a batch in a single call.</summary>
    Task<ResolveResult> ResolveAsync(IReadOnlyList<string> tokens, CancellationToken ct);
}
