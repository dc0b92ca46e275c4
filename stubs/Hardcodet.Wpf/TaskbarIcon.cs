// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (the Hardcodet.NotifyIcon.Wpf package is not
// served): a WPF element that owns a tray icon (here a WinForms NotifyIcon), shows balloon tips on it and
// raises the balloon clicked/closed routed events, as the package's does.
using System;
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification;

public class TaskbarIcon : FrameworkElement, IDisposable
{
    public static readonly RoutedEvent TrayBalloonTipClickedEvent = EventManager.RegisterRoutedEvent(
        nameof(TrayBalloonTipClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

    public static readonly RoutedEvent TrayBalloonTipClosedEvent = EventManager.RegisterRoutedEvent(
        nameof(TrayBalloonTipClosed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

    private readonly System.Windows.Forms.NotifyIcon notifyIcon;
    private bool isDisposed;

    public TaskbarIcon()
    {
        notifyIcon = new System.Windows.Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Visible = true
        };
        notifyIcon.BalloonTipClicked += (_, _) => RaiseEvent(new RoutedEventArgs(TrayBalloonTipClickedEvent, this));
        notifyIcon.BalloonTipClosed += (_, _) => RaiseEvent(new RoutedEventArgs(TrayBalloonTipClosedEvent, this));
    }

    public event RoutedEventHandler TrayBalloonTipClicked
    {
        add => AddHandler(TrayBalloonTipClickedEvent, value);
        remove => RemoveHandler(TrayBalloonTipClickedEvent, value);
    }

    public event RoutedEventHandler TrayBalloonTipClosed
    {
        add => AddHandler(TrayBalloonTipClosedEvent, value);
        remove => RemoveHandler(TrayBalloonTipClosedEvent, value);
    }

    /// <summary>Shows a balloon tip with the given title, message and standard icon.</summary>
    public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
    {
        if (isDisposed)
        {
            return;
        }

        var icon = symbol switch
        {
            BalloonIcon.Info => System.Windows.Forms.ToolTipIcon.Info,
            BalloonIcon.Warning => System.Windows.Forms.ToolTipIcon.Warning,
            BalloonIcon.Error => System.Windows.Forms.ToolTipIcon.Error,
            _ => System.Windows.Forms.ToolTipIcon.None
        };
        notifyIcon.ShowBalloonTip(10000, title, message, icon);
    }

    public void Dispose()
    {
        if (isDisposed)
        {
            return;
        }

        isDisposed = true;
        notifyIcon.Visible = false;
        notifyIcon.Dispose();
        GC.SuppressFinalize(this);
    }
}
