/*
 * Exception that pairs a job error key with a detail message.
 */
using System;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

sealed class ExportException(JobErrorKey errorKey, string detail) : Exception(detail)
{
    /// <summary>
    /// Set at construction and read-only, while the detail becomes Message.
    /// </summary>
    public JobErrorKey ErrorKey { get; } = errorKey;
}
