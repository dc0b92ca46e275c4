/*
 * Finishes activation once the offline validator reports a valid license: it shows an
 * informational balloon and then launches the main UI with the default session source.
 */
using System.Timers;
using System.Windows;
using Lornetec.Culture;
using Lornetec.Licensing.Validation;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.CompareTool.BackgroundWorker.Models;

namespace Lornetec.CompareTool.Activation
{
    public class ActivationCompletion
    {
        private readonly IOfflineLicenseValidator _validator;
        private readonly IMainUiLauncher _mainUiLauncher;
        private readonly INotificationManager _notificationManager;

        public ActivationCompletion(IOfflineLicenseValidator validator, IMainUiLauncher mainUiLauncher, INotificationManager notificationManager)
        {
            _validator = validator;
            _mainUiLauncher = mainUiLauncher;
            _notificationManager = notificationManager;
        }

        public void Complete()
        {
            // Any status other than Valid ends here silently, so no balloon appears and the main
            // UI is not launched.
            if (_validator.Validate().Status != LicenseStatus.Valid) return;

            _notificationManager.ShowBalloonMessage(Messages.Activation_Balloon_Content, 
                Messages.Activation_Balloon_Title, NotificationType.Info);
            // The main UI is launched only after the balloon has been requested, and a null first
            // argument is passed.
            _mainUiLauncher.Launch(null, SessionLaunchSource.Default);
        }
    }
}
