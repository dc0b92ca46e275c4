/*
 * Code-behind for the notification view: after loading its XAML it takes a
 * NotificationControlViewModel from IocContainer.Instance and sets it as the DataContext that the
 * bindings read.
 */
using Lornetec.Ioc;

namespace Lornetec.CompareTool.Notifications
{
    /// <summary>
    /// Interaction logic for NotificationControl.xaml
    /// </summary>
    public partial class NotificationControl
    {
        public NotificationControl()
        {
            InitializeComponent();

            var viewModel = IocContainer.Instance.Get<NotificationControlViewModel>();
            DataContext = viewModel;
        }
    }
}
