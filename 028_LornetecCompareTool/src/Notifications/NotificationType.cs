/*
 * Notification severity levels with fixed integer values, Info through Error.
 */
namespace Lornetec.CompareTool.Notifications;

public enum NotificationType
{
    Info = 0,
    Warning = 1,
    Error = 2
}
