using System.Runtime.CompilerServices;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class TaskAssertExtensions
{
    /// <summary>
    /// Awaits the task and returns its result; throws an <see cref="AssertionFailedException"/> naming the
    /// caller's member, file and line when the result is null.
    /// </summary>
    public static async Task<T> AssertResultNotNull<T>(this Task<T?> task, string? message = null,
        [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        where T : class
    {
        var result = await task.ConfigureAwait(false);
        return result ?? throw new AssertionFailedException(
            $"{message ?? "task result was null"} (in {member} at {System.IO.Path.GetFileName(file)}:{line})");
    }
}
