using System;

namespace Lornetec.Utilities.NetStandard.Diagnostics;

/// <summary>
/// Thrown when an internal invariant does not hold, either by <see cref="Assert"/> or directly by
/// code that reaches a state it considers impossible.
/// </summary>
public class AssertionFailedException : Exception
{
    public AssertionFailedException(string message)
        : base(message)
    {
    }

    public AssertionFailedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
