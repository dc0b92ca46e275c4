/*
 * Runs the license renewal at startup and decides what the user sees next. RenewLicense starts
 * RenewIfDue and, when a non-silent renewal is still pending, shows a checking status on the
 * splash or in a dialog. It then reports the key attempt through notifications. Any exception in
 * that path is logged and forwarded to ExceptionsPubSub, and the method returns null. Run opens
 * the server-unreachable dialog or launches the main UI, depending on the result. The constructor
 * subscribes to the activator's Changed event, so a later valid license snapshot clears the
 * notification state.
 */
extern alias activation;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.Splash;
using Lornetec.Culture;
using Lornetec.ExceptionHandling;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using log4net;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Activation
{
    public class StartupLicenseCheck
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(StartupLicenseCheck));

        private readonly IMainUiLauncher _mainUiLauncher;
        private readonly INotificationManager _notificationManager;
        private readonly IOnboardingDialogService _onboardingDialogService;
        private readonly LicenseActivator _licenseActivator;
        private readonly IStartupSplash _startupSplash;

        public StartupLicenseCheck(
            LicenseActivator licenseActivator,
            INotificationManager notificationManager,
            IMainUiLauncher mainUiLauncher,
            IOnboardingDialogService onboardingDialogService,
            IStartupSplash startupSplash)
        {
            _licenseActivator = licenseActivator;
            _notificationManager = notificationManager;
            _mainUiLauncher = mainUiLauncher;
            _onboardingDialogService = onboardingDialogService;
            _startupSplash = startupSplash;

            // The subscription is made for the lifetime of this object and is never removed here.
            _licenseActivator.Changed += OnLicenseChanged;
        }

        public async Task Run(SessionLaunchSource launchSource, bool silent)
        {
            LicenseRenewalResult referral = await RenewLicense(silent).ConfigureAwait(false);

            // Checked before the outcome, so a result marked unreachable shows the dialog even if
            // its outcome is Licensed.
            if (referral is { ServerUnreachable: true })
            {
                // When silent, the dialog callback launches nothing and closing the dialog does
                // not quit.
                _onboardingDialogService.ShowServerUnreachable(() =>
                {
                    if (!silent)
                    {
                        _mainUiLauncher.Launch(null, launchSource);
                    }
                }, quitOnClose: !silent);

                return;
            }
            else if (referral == null || referral.Outcome != LicenseRenewalOutcome.Licensed)
            {
                _mainUiLauncher.Launch(null, launchSource);
            }
        }

        private async Task<LicenseRenewalResult> RenewLicense(bool silent)
        {
            try
            {
                Task<LicenseRenewalResult> renewal = _licenseActivator.RenewIfDue(LicenseRenewalTrigger.Startup);

                // While a non-silent renewal is still pending, the splash shows
                // the checking status, or the checking dialog when it cannot.
                bool delayed = !silent && !renewal.IsCompleted;

                // Short-circuiting means TrySetStatus is only attempted when the renewal is
                // pending and not silent.
                bool shown = delayed && _startupSplash.TrySetStatus(Messages.Activation_CheckingLicense);
                if (delayed && !shown)
                {
                    _onboardingDialogService.ShowChecking(renewal);
                }

                LicenseRenewalResult result = await renewal.ConfigureAwait(false);

                // Restores the splash status only if this method changed it.
                if (shown)
                {
                    _startupSplash.TrySetStatus(Messages.Splash_Starting);
                }

                HandleFailedActivation(result.KeyAttempt);

                return result;
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
                ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Critical);

                return null;
            }
        }

        private void HandleFailedActivation(ProductKeyAttempt keyAttempt)
        {
            // Case order matters: a null attempt does nothing, then success clears state, then an
            // attempt carrying an unreachable key. Every other attempt gets the generic
            // background-failure message.
            switch (keyAttempt)
            {
                case null:
                    break;

                case { Succeeded: true }:
                    _notificationManager.CleanupState();
                    break;

                case { UnreachableKey: { } key }:
                    _notificationManager.SetFailedKey(key);
                    // A missing message is shown as an empty string rather than null.
                    ShowActivationError(keyAttempt.UnreachableMessage ?? string.Empty);
                    break;

                default:
                    ShowActivationError(Messages.Error_BackgroundActivationFailed);
                    break;
            }
        }

        private void ShowActivationError(string message)
        {
            var heading = "Activation error";
            _notificationManager.ShowBalloonMessage(message, heading, NotificationType.Error);
            // The same text and heading go to both the balloon and the activation notification.
            _notificationManager.TriggerActivationNotificationChange(message, heading, NotificationType.Error);
        }

        private void OnLicenseChanged(object _, LicenseSnapshot snapshot)
        {
            // Only a Valid status clears state; other statuses leave notifications as they are.
            if (snapshot.Status == LicenseStatus.Valid)
            {
                _notificationManager.CleanupState();
            }
        }
    }
}
