using System;

namespace Lornetec.Utilities.NetStandard.Diagnostics;

/// <summary>
/// Marks a class whose instances may be used from several threads at once; a documentation
/// marker with no effect at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class ThreadSafeAttribute : Attribute
{
}
