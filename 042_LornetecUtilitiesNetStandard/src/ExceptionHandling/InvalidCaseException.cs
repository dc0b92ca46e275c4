using System;

namespace Lornetec.Utilities.NetStandard.ExceptionHandling;

/// <summary>
/// Thrown when a switch or if-chain meets a value it has no case for, such as an enum member
/// added after the code was written.
/// </summary>
public class InvalidCaseException : Exception
{
    /// <param name="value">The unhandled value; it is kept and named in the message.</param>
    public InvalidCaseException(object? value)
        : base($"Invalid case: {value ?? "null"}" + (value is null ? "" : $" ({value.GetType().Name})"))
    {
        Value = value;
    }

    /// <summary>The value that had no case.</summary>
    public object? Value { get; }
}
