using System.Runtime.CompilerServices;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class TypeAssertExtensions
{
    /// <summary>
    /// The value as a <typeparamref name="T"/>; throws an <see cref="AssertionFailedException"/> naming the
    /// caller's member, file and line when it is null or of another type.
    /// </summary>
    public static T AssertIsType<T>(this object? value, string? message = null, [CallerMemberName] string member = "",
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        if (value is T typed)
            return typed;

        throw new AssertionFailedException(
            $"{message ?? $"expected a {typeof(T).Name} but got {value?.GetType().Name ?? "null"}"} (in {member} at {System.IO.Path.GetFileName(file)}:{line})");
    }
}
