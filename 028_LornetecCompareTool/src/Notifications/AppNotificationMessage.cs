/*
 * Immutable notification payload of type, text and title; a null, empty or whitespace title is
 * replaced by Culture.Shared.Lornetec when it is constructed.
 */
namespace Lornetec.CompareTool.Notifications
{
    public class AppNotificationMessage
    {
        public AppNotificationMessage(NotificationType type, string message, string title)
        {
            Type = type;
            Message = message;
            Title = string.IsNullOrWhiteSpace(title) ? Culture.Shared.Lornetec : title;
        }
        public NotificationType Type { get; }
        public string Message { get; }
        public string Title { get; }
    }
}
