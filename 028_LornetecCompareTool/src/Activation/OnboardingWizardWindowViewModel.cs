/*
 * Backs a window that tracks a license renewal check and whether the license server was reached.
 * CheckLicense raises IsChecking while it awaits a renewal task, then records whether the server
 * was unreachable. On a Licensed outcome it closes the window through CloseWindowEventHandler and
 * runs the stored callback. ShowServerUnreachable stores a callback and a quit flag, which
 * ClearServerUnreachable hands back and resets. OnClosedByUser consumes them: it runs the callback
 * when the offline license validates, or exits the application when quitting was requested.
 */
extern alias activation;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.Shell;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using Lornetec.WPF;
using System;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Activation
{
    public class OnboardingWizardWindowViewModel : LornetecViewModelBase
    {
        public delegate OnboardingWizardWindowViewModel Factory();

        private readonly INotificationManager _notificationManager;
        private readonly ILicenseActivator _licenseActivator;
        private readonly IApplicationExit _applicationExit;
        private readonly IOfflineLicenseValidator _offlineLicenseValidator;

        /// <summary>
        /// Callback kept until ClearServerUnreachable takes it and sets it to null, so each stored
        /// callback is invoked at most once.
        /// </summary>
        private Action _onLicensed;
        /// <summary>
        /// Once any caller asks to quit on close, this stays true until ClearServerUnreachable
        /// resets it.
        /// </summary>
        private bool _quitOnClose;

        public EventHandler CloseWindowEventHandler;

        private readonly SafeCommand _closeCmd;
        private readonly SafeCommand _tryAgainCmd;
        private readonly SafeCommand _productKeyCmd;

        private bool _isChecking;
        private bool _isServerUnreachable;

        public OnboardingWizardWindowViewModel(
            INotificationManager notificationManager,
            IWindowConfigurationProvider windowConfigurationProvider,
            ILicenseActivator licenseActivator,
            IApplicationExit applicationExit,
            IOfflineLicenseValidator validator)
            : base(windowConfigurationProvider)
        {
            _notificationManager = notificationManager;
            _licenseActivator = licenseActivator;
            _applicationExit = applicationExit;
            _offlineLicenseValidator = validator;
            _closeCmd = new SafeCommand(Close);
            _tryAgainCmd = new SafeCommand(OnTryAgain);
            _productKeyCmd = new SafeCommand(OnEnterProductKey);
        }

        public SafeCommand CloseCommand => _closeCmd;

        public SafeCommand TryAgainCommand => _tryAgainCmd;

        public SafeCommand EnterProductKeyCommand => _productKeyCmd;

        public bool IsChecking
        {
            get => _isChecking;
            private set
            {
                // ShowsServerUnreachable is derived from this flag, so it needs its own change
                // notification whenever the flag actually changes.
                if (SetProperty(ref _isChecking, value))
                {
                    OnPropertyChanged(nameof(ShowsServerUnreachable));
                }
            }
        }

        public bool IsServerUnreachable
        {
            get => _isServerUnreachable;
            private set
            {
                if (SetProperty(ref _isServerUnreachable, value))
                {
                    OnPropertyChanged(nameof(ShowsServerUnreachable));
                }
            }
        }

        /// <summary>
        /// Keeps the unreachable state hidden while a check is running, even if IsServerUnreachable
        /// is still true from an earlier result.
        /// </summary>
        public bool ShowsServerUnreachable => IsServerUnreachable && !IsChecking;

        public async Task CheckLicense(Task<LicenseRenewalResult> renewal)
        {
            IsChecking = true;

            // WhenAny does not rethrow, so a faulted or cancelled renewal
            // is read off `Status` and treated as having no result.
            await Task.WhenAny(renewal);
            LicenseRenewalResult referral = renewal.Status == TaskStatus.RanToCompletion
                ? renewal.Result
                : null;

            // A faulted or cancelled renewal leaves referral null, which counts as reachable here
            // and clears the flag.
            IsServerUnreachable = referral is { ServerUnreachable: true };
            IsChecking = false;

            // Any outcome other than Licensed leaves the window open and keeps the stored callback
            // and quit flag.
            if (referral == null || referral.Outcome != LicenseRenewalOutcome.Licensed)
            {
                return;
            }

            // The callback is taken and the pending state reset first; the callback runs only
            // after the window has been told to close.
            Action onLicensed = ClearServerUnreachable();
            CloseWindowEventHandler?.Invoke(this, EventArgs.Empty);
            onLicensed?.Invoke();
        }

        public void ShowServerUnreachable(Action onLicensed, bool quitOnClose)
        {
            // The first stored callback wins, and later calls do not replace it, while the quit
            // flag only accumulates. For example, calls with (A, false) and then (B, true) keep A
            // and set quit to true.
            _onLicensed ??= onLicensed;
            _quitOnClose |= quitOnClose;

            // While a check is running, CheckLicense sets the flag from its own result instead.
            if (!IsChecking)
            {
                IsServerUnreachable = true;
            }
        }

        public Task TryAgain() => CheckLicense(_licenseActivator.RenewIfDue(LicenseRenewalTrigger.ManualRefresh));

        /// <summary>
        /// Drops the stored callback without invoking it and hides the unreachable state.
        /// </summary>
        private void OnEnterProductKey()
        {
            ClearServerUnreachable();
            IsServerUnreachable = false;
        }

        public void OnClosedByUser()
        {
            // Closing the window only has consequences while the unreachable state is set.
            if (!IsServerUnreachable)
            {
                return;
            }

            // Read before ClearServerUnreachable, which resets the field to false.
            bool quitOnClose = _quitOnClose;
            Action onLicensed = ClearServerUnreachable();

            // A license that still validates offline lets the session carry on;
            // otherwise closing ends the session only when asked to quit on close.
            if (_offlineLicenseValidator.Validate().Status == LicenseStatus.Valid)
            {
                onLicensed?.Invoke();

                return;
            }

            if (quitOnClose)
            {
                // The returned task is not awaited.
                _applicationExit.ExitAsync();
            }
        }

        private Action ClearServerUnreachable()
        {
            Action onLicensed = _onLicensed;
            _onLicensed = null;
            _quitOnClose = false;

            return onLicensed;
        }

        private void Close()
        {
            // Clears any failed key held by the notification manager before the window closes.
            _notificationManager.SetFailedKey(null);
            CloseWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void OnTryAgain()
        {
            TryAgain();
        }
    }
}
