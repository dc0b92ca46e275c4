using System;

namespace Lornetec.Utilities.NetStandard.Diagnostics;

/// <summary>
/// Marks a self-check method that is meant to run only in debug runs (see
/// <see cref="ExecutionFlags.RunDebugMethods"/>); the attribute itself is a marker and changes nothing.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public sealed class ShouldExecuteOnlyInDebugAttribute : Attribute
{
}
