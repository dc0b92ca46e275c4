using Lornetec.Bind.Types;

using Lornetec.Bind.Worker.Contracts;

using log4net;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>Names a cause by its key, and for an internal failure also logs the exception's cause.</summary>
internal static class JobFailures
{
    /// <summary>
    /// Only Internal failures log the exception's cause; every other key logs just the job and key.
    /// </summary>
    public static void Log(ILog log, string job, JobErrorKey key, Exception e) =>
        log.Warn(key == JobErrorKey.Internal
            ? $"{job} failed: {key}\n{FailureCause.Of(e)}"
            : $"{job} failed: {key}");
}
