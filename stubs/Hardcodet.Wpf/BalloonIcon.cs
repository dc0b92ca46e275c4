// Stand-in for Hardcodet.Wpf.TaskbarNotification.BalloonIcon (the Hardcodet.NotifyIcon.Wpf package is not served).
namespace Hardcodet.Wpf.TaskbarNotification;

public enum BalloonIcon
{
    None,
    Info,
    Warning,
    Error
}
