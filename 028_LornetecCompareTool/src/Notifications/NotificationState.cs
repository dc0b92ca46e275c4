/*
 * Observable holder for the current app notification message and the failed key, raising
 * PropertyChanged so bound views update.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornetec.CompareTool.Notifications;

/// <summary>
/// ViewModel for App icon wide notification.
/// </summary>
public class NotificationState : ObservableObject
{
    private AppNotificationMessage? _message;
    private string? _failedKey;

    public AppNotificationMessage? Message
    {
        get
        {
            return _message;
        }
        set
        {
            // Values equal by == raise no PropertyChanged; FailedKey, by contrast, notifies on
            // every assignment.
            if (_message == value)
            {
                return;
            }

            _message = value;
            OnPropertyChanged();
        }
    }

    public string? FailedKey
    {
        get => _failedKey;
        set
        {
            _failedKey = value;
            OnPropertyChanged();
        }
    }
}
