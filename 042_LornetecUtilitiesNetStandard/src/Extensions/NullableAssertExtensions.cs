using System.Runtime.CompilerServices;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class NullableAssertExtensions
{
    /// <summary>
    /// The value inside <paramref name="value"/>; throws an <see cref="AssertionFailedException"/> naming the
    /// caller's member, file and line when it has none.
    /// </summary>
    public static T AssertHasValue<T>(this T? value, string? message = null, [CallerMemberName] string member = "",
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) where T : struct
    {
        return value ?? throw new AssertionFailedException(
            $"{message ?? "value had no value"} (in {member} at {System.IO.Path.GetFileName(file)}:{line})");
    }
}
