using System;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>An <see cref="IProgress{T}"/> that invokes the handler synchronously on the reporting thread. This differs from Progress&lt;T&gt;, which dispatches to the captured SynchronizationContext.</summary>
internal sealed class InlineProgress<T>(Action<T> report) : IProgress<T>
{
    /// <summary>
    /// Handler exceptions reach the reporter, and a slow handler blocks it.
    /// </summary>
    public void Report(T value) => report(value);
}
