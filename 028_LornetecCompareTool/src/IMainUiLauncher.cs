using System;
using Lornetec.CompareTool.BackgroundWorker;

namespace Lornetec.CompareTool;

/// <summary>
/// Opens the compare selector once the terms are accepted and a licence is valid.
/// </summary>
public interface IMainUiLauncher
{
    void Launch(IComparisonLauncherParams? launcherParams = null,
        SessionLaunchSource launchSource = SessionLaunchSource.Default);

    void Launch(SessionLaunchSource launchSource, Action onShown);

    bool EnsureCanCompare();
}
