/*
 * Mirrors a shared NotificationState into bindable Title, Message, Type and Visibility properties
 * for the notification control. The constructor copies any message already present, then
 * subscribes to the state's PropertyChanged so later changes to its Message property reach the
 * view. The hide command only sets the local Visibility and leaves the state untouched, so the
 * banner shows again the next time the state raises a Message change with a non-null message.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.WPF;

namespace Lornetec.CompareTool.Notifications
{
    public class NotificationControlViewModel : ObservableRecipient
    {
        private readonly NotificationState _notificationState;
        private string _message;
        private Visibility _visibility = Visibility.Hidden;
        private string _title;
        private NotificationType _type;
        private readonly SafeCommand _hideCommand;

        public NotificationControlViewModel(NotificationState notificationState)
        {
            _notificationState = notificationState;
            // The command's parameter is ignored, and the command can always execute.
            _hideCommand = new SafeCommand(_ => HideButtonClickEventHandler(), _ => true);
            // At construction the banner is shown only when a message exists and its text is not
            // null, empty or whitespace; the title needs no check here because
            // AppNotificationMessage has already supplied its default.
            if (_notificationState.Message is not null && !string.IsNullOrWhiteSpace(_notificationState.Message.Message))
            {
                Visibility = Visibility.Visible;
                Title = _notificationState.Message.Title;
                Message = _notificationState.Message.Message;
                Type = _notificationState.Message.Type;
            }
            else
            {
                Visibility = Visibility.Hidden;
            }
            // The subscription is made after the initial copy, so the starting state is read once
            // here and later states arrive through events.
            _notificationState.PropertyChanged += NotificationStatePropertyChanged;
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }
        public NotificationType Type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }
        public SafeCommand HideButtonClick => _hideCommand;

        private void HideButtonClickEventHandler()
        {
            Visibility = Visibility.Hidden;
        }

        private void PropertyChangedEventHandler(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to other state properties are ignored. A null Message hides the banner but
            // leaves the previous Title, Message and Type in place, while a non-null Message shows
            // the banner and copies all three fields.
            if (e.PropertyName == nameof(NotificationState.Message))
            {
                if(_notificationState?.Message is null)
                {
                    Visibility = Visibility.Hidden;
                }
                else
                {
                    Visibility = Visibility.Visible;
                    Message = _notificationState.Message.Message;
                    Title = _notificationState.Message.Title;
                    Type = _notificationState.Message.Type;
                }
            }
        }

        private void NotificationStatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler(e);
        }
    }
}
