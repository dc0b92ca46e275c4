// Stand-in: the generated constructors call a protection runtime (ProtectionRuntime.Guard,
// Context.Default) that is not in the repository. These types only record that initialisation has
// run; they perform no check of their own.
using System.Threading;

namespace Lornetec.Bind.Types;

internal static class ProtectionRuntime
{
    internal static class Guard
    {
        private static int initialized;

        /// <summary>Marks the runtime initialised; calls after the first do nothing.</summary>
        internal static void Initialize() => Interlocked.CompareExchange(ref initialized, 1, 0);
    }
}

internal sealed class Context
{
    private int initialized;

    internal static Context Default { get; } = new();

    /// <summary>Marks the context initialised; calls after the first do nothing.</summary>
    internal void EnsureInitialized() => Interlocked.CompareExchange(ref initialized, 1, 0);
}
