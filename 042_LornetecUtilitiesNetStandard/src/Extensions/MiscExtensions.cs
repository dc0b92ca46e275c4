using System;
using System.Runtime.CompilerServices;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class MiscExtensions
{
    /// <summary>
    /// Returns the value when it is not null; otherwise throws an <see cref="AssertionFailedException"/> naming the
    /// message (if any) and the caller's member, file and line.
    /// </summary>
    public static T AssertNotNull<T>(this T? value, string? message = null, [CallerMemberName] string member = "",
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) where T : class
    {
        return value ?? throw NullFailure(message, member, file, line);
    }

    /// <inheritdoc cref="AssertNotNull{T}(T?, string?, string, string, int)"/>
    public static T AssertNotNull<T>(this T? value, string? message = null, [CallerMemberName] string member = "",
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) where T : struct
    {
        return value ?? throw NullFailure(message, member, file, line);
    }

    private static AssertionFailedException NullFailure(string? message, string member, string file, int line)
    {
        return new AssertionFailedException(
            $"{message ?? "value was null"} (in {member} at {System.IO.Path.GetFileName(file)}:{line})");
    }
}
