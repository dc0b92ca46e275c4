/*
 * Record pairing an application version string with the time verification last ran.
 */
using System;

#nullable enable
namespace Lornetec.CompareTool.SystemVerificationControl;

public record SystemVerificationRun(string AppVersion, DateTime LastRun)
{
    public string AppVersion { get; init; } = AppVersion;
    public DateTime LastRun { get; init; } = LastRun;
}
