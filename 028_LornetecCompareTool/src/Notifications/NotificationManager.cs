/*
 * Shows system tray balloon tips and records app-wide notification messages in the shared
 * NotificationState. Both paths drop a message when there is no tray icon or its text is blank. A
 * balloon carries one click action, stored in _onBalloonAction; click and close handlers are
 * attached on the UI thread when it is shown and detached, with the action cleared, when the
 * balloon is clicked or closed. The tray icon comes from TaskBarIconProvider and is disposed with
 * this manager.
 */
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.Utilities.NetFramework.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Lornetec.CompareTool.Notifications;

public class NotificationManager : Lornetec.Utilities.NetStandard.Disposable.LockableDisposableBase, INotificationManager, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(NotificationManager));

    private readonly IMainUiLauncher mainUiLauncher;
    private readonly NotificationState _state;
    /// <summary>
    /// Stays null when the provider has no icon, and the display paths then skip their work.
    /// </summary>
    private readonly TaskbarIcon notifyIcon;
    private readonly IDispatcherWrapper dispatcher;

    /// <summary>
    /// Action run when the current balloon is clicked; shared by all balloons, so showing a new one
    /// replaces it.
    /// </summary>
    private Action? _onBalloonAction;

    public NotificationManager(NotificationState notificationState,
        NotifyIconViewModel notifyIconViewModel,
        IMainUiLauncher mainUiLauncher,
        TaskBarIconProvider taskBarIconProvider,
        IDispatcherWrapper dispatcher)
    {
        _state = notificationState;

        this.mainUiLauncher = mainUiLauncher;

        this.dispatcher = dispatcher;

        var icon = taskBarIconProvider.TaskbarIcon;
        if (icon != null)
        {
            Log.Debug($"Initializing the system tray icon ...");
            this.notifyIcon = icon;
            this.notifyIcon.DataContext = notifyIconViewModel;
        }
    }

    public void SetFailedKey(string key)
    {
        _state.FailedKey = key;
    }

    public void TriggerActivationNotificationChange(string content, string title, NotificationType notificationType)
    {
        var notification = new AppNotificationMessage(notificationType, content, title);
        // A true result means the message must be skipped, so the state keeps its previous
        // message.
        if (ShouldPerformActionOnMessage(notification))
        {
            return;
        }

        _state.Message = notification;
    }

    public void CleanupState()
    {
        _state.Message = null;
    }

    public void ShowBalloonMessage(string message, string title, NotificationType notificationType)
    {
        // Without a custom action, clicking the balloon launches the main UI.
        ShowBalloonMessageWithCustomAction(message, title, notificationType, OpenComparisonsPage );
    }

    public void ShowBalloonMessageWithCustomAction(string message, string title, NotificationType notificationType, Action customFunction)
    {
        try
        {
            var targetNotifyIcon = notifyIcon;

            if (targetNotifyIcon == null)
            {
                Log.Warn("NotifyIcon is not initialized.");
                return;
            }

            _onBalloonAction = customFunction;

            var notification = new AppNotificationMessage(notificationType, message, title);
            if (ShouldPerformActionOnMessage(notification))
            {
                Log.Info("The message is invalid or NotifyIcon is not set. Skipping notification.");
                return;
            }

            var icon = GetBalloonIconByMessageType(notification);

            // Showing and hooking run on the dispatcher thread; when queued, they happen after
            // this method returns, so the surrounding catch does not see their exceptions.
            PerformOperationOnUIThread(() =>
            {
                targetNotifyIcon.TrayBalloonTipClicked += OnBalloonTipClicked;
                targetNotifyIcon.TrayBalloonTipClosed += OnBalloonTipClosed;

                targetNotifyIcon.ShowBalloonTip(notification.Title, notification.Message, icon);
                Log.Debug("Notification balloon displayed.");
            });
        }
        catch (Exception ex)
        {
            Log.Error("An error occurred while showing the balloon message.", ex);
        }
    }

    private void PerformOperationOnUIThread(Action action)
    {
        if (dispatcher.CheckAccess())
        {
            action.Invoke();
        }
        else
        {
            // BeginInvoke does not wait; the action runs later at Background priority, and its own
            // try/catch logs failures that would otherwise surface on the dispatcher.
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error("An error occurred while showing the balloon message.", ex);
                }
            }, DispatcherPriority.Background);
        }
    }

    private void OnBalloonTipClicked(object? sender, RoutedEventArgs a)
    {
        Log.Debug("Notification balloon action invoked.");
        _onBalloonAction?.Invoke();
        // Unhooking after the action means a click runs it once and a later close of the same
        // balloon finds nothing to run.
        UnHookEvents();
    }

    private void OnBalloonTipClosed(object? _, RoutedEventArgs a)
    {
        Log.Debug("Notification balloon closed.");
        UnHookEvents();
    }

    private void UnHookEvents()
    {
        if (notifyIcon is not null)
        {
            notifyIcon.TrayBalloonTipClicked -= OnBalloonTipClicked;
            notifyIcon.TrayBalloonTipClosed -= OnBalloonTipClosed;
        }

        _onBalloonAction = null;
    }

    // Default action for ShowBalloonMessage: launches the main UI
    private void OpenComparisonsPage()
    {
        mainUiLauncher.Launch(null, SessionLaunchSource.NotifyIcon);
    }

    private static BalloonIcon GetBalloonIconByMessageType(AppNotificationMessage notification)
    {
        // Any type other than Info, Warning or Error shows the balloon with no icon.
        return notification.Type switch
        {
            NotificationType.Info => BalloonIcon.Info,
            NotificationType.Warning => BalloonIcon.Warning,
            NotificationType.Error => BalloonIcon.Error,
            _ => BalloonIcon.None
        };
    }

    private bool ShouldPerformActionOnMessage(AppNotificationMessage? notification)
    {
        // Returns true, meaning skip, when there is no tray icon or the message is null, empty or
        // whitespace.
        if (notifyIcon is null || string.IsNullOrWhiteSpace(notification?.Message))
        {
            return true;
        }

        return false;
    }

    protected override void PerformDispose(bool disposing)
    {
        notifyIcon?.Dispose();
    }
}
