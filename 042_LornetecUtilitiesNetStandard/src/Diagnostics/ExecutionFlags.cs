using System;

namespace Lornetec.Utilities.NetStandard.Diagnostics;

/// <summary>
/// Process-wide switches for self-checks: whether <see cref="Assert"/> enforces its conditions and
/// whether debug-only validation passed to <see cref="RunDebug"/> runs. Asserts are on and debug
/// methods off until configuration calls <see cref="Overwrite"/>.
/// </summary>
public sealed class ExecutionFlags
{
    private static volatile ExecutionFlags instance = new ExecutionFlags(true, false);

    private ExecutionFlags(bool runAsserts, bool runDebugMethods)
    {
        RunAsserts = runAsserts;
        RunDebugMethods = runDebugMethods;
    }

    /// <summary>The flags currently in force.</summary>
    public static ExecutionFlags Instance => instance;

    /// <summary>Whether failed assertions throw <see cref="AssertionFailedException"/>.</summary>
    public bool RunAsserts { get; }

    /// <summary>Whether actions passed to <see cref="RunDebug"/> are executed.</summary>
    public bool RunDebugMethods { get; }

    /// <summary>Replaces the flags for the whole process.</summary>
    public static void Overwrite(bool runAsserts, bool runDebugMethods) =>
        instance = new ExecutionFlags(runAsserts, runDebugMethods);

    /// <summary>Runs <paramref name="action"/> only when debug methods are switched on.</summary>
    public static void RunDebug(Action action)
    {
        if (Instance.RunDebugMethods)
            action();
    }
}
