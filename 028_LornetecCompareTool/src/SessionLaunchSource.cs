namespace Lornetec.CompareTool;

/// <summary>
/// What opened a selector session; its name is logged with the session.
/// </summary>
public enum SessionLaunchSource
{
    Default,
    Ipc,
    TrayIcon,
    NotifyIcon,
    GlobalShortCut
}
