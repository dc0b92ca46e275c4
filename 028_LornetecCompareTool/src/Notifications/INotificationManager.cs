/*
 * Shows balloon and activation notifications at a chosen severity, with one form that also takes a
 * caller-supplied action. It resets per-session state on request and is disposable, so its
 * resources can be released.
 */
namespace Lornetec.CompareTool.Notifications;

public interface INotificationManager : System.IDisposable
{
    void ShowBalloonMessage(string message, string title, NotificationType notificationType);
    void ShowBalloonMessageWithCustomAction(string message, string title, NotificationType notificationType, System.Action customFunction);
    void SetFailedKey(string key);
    void TriggerActivationNotificationChange(string content, string title, NotificationType notificationType);

    /// <summary>
    /// Resets per-session notification state.
    /// </summary>
    void CleanupState();
}
