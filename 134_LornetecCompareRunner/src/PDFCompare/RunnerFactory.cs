/*
 * Binds the shared config, job object and executable path once, so each Create call only adds the
 * dispose callback for the new runner.
 */
using System.Runtime.Versioning;
using Lornetec.CompareRunner.Supervision;

namespace Lornetec.CompareRunner.PDFCompare;

[SupportedOSPlatform("windows")]
public class RunnerFactory(
    RunnerConfig runnerConfig,
    Win32JobObject win32JobObject,
    string executablePath)
{
    public Runner Create(Action onDispose) => new(runnerConfig, win32JobObject, executablePath, onDispose);
}
