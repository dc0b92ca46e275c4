using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Jobs;

namespace Lornetec.Bind.Engine.Workers;

/// Bundles the host-supplied, per-instance inputs of a <see cref="CarryAligner"/>
/// [[carry-alignment-quality.l#carry-alignment-quality.interfaces.role-layout]] — the extracted tree
/// [[carry-alignment-quality.l#carry-alignment-quality.dependencies.supplies-roots]], the task runner [[carry-alignment-quality.l#carry-alignment-quality.dependencies.channels-for-unit-tests]], and the per-unit
/// preparation getter [[carry-alignment-quality.l#carry-alignment-quality.interfaces.per-unit-preparation]] — ahead of its two child factories, so the worker factory [[carry-alignment-quality.l#carry-alignment-quality.scope.factory-style]] can thread
/// them as one group [[carry-alignment-quality.l#carry-alignment-quality.behavior.per-instance-state-through-factory]].
public sealed record CarryAlignerOptions(
    string Root,
    TaskRunner Run)
{
    /// <summary>
    /// Kept out of the positional parameters, so it can be set only in an object initializer. Left
    /// unset, it stays null, meaning no per-unit preparation is supplied for this instance.
    /// </summary>
    public System.Func<CancellationToken, Task<SourcePreparation>> Prepared { get; init; }
}
