/*
 * Connects four licensing commands from the transport to actions: opening the purchase page in the
 * default browser, deactivating through the license activator, and driving a small activation
 * state machine. Activation and cancel write a step ("enter", "verifying", "success", "error") and
 * an error text into the shared LicensingActivationContext. After each write they push the
 * matching settings through the binder so the UI re-reads them. Activation runs on a thread-pool
 * task and, on success, resolves ActivationCompletion to signal completion. Deactivation runs on
 * the UI dispatcher, closes all shell windows through the messenger and reopens the onboarding
 * activation form.
 */
extern alias activation;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;
using Lornetec.CompareTool.SettingsUi.WebSettings.Settings;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers
{
    /// <summary>
    /// Handles the 'licensing.*' command namespace.
    /// Covers buy, deactivate, activate, and cancelActivation commands.
    /// <para>
    /// State reads ('licensing.activationStep', 'licensing.activationError') are served
    /// from <see cref="LicensingActivationContext"/>; each state-mutating handler re-pushes
    /// them through the settings binder after updating it.
    /// </para>
    /// </summary>
    public class LicenseCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Shared with the settings reads for the two licensing state keys; this class only writes
        /// Step and Error, and each write is followed by a push of the matching key.
        /// </summary>
        private readonly LicensingActivationContext _activationContext;
        private readonly ILicenseActivator _licenseActivator;

        public LicenseCommandHandler(
            WebFrame.Abstractions.Transport.TransportHost transport,
            WebFrame.Abstractions.Settings.SettingsBinder binder,
            log4net.ILog log,
            LicensingActivationContext activationContext,
            LicenseDependencies deps)
            : base(transport, binder, log)
        {
            _activationContext = activationContext;
            // May be null when deps carries no activator; deactivate then skips the activator
            // call, and activate reports "License service unavailable".
            _licenseActivator = deps.Activator;
        }

        // ------------------------------------------------------------------ Register

        public override void Register()
        {
            Transport.OnCommand("licensing.buy", HandleBuy);
            Transport.OnCommand("licensing.deactivate", HandleDeactivate);
            Transport.OnCommand("licensing.activate", HandleActivate);
            Transport.OnCommand("licensing.cancelActivation", HandleCancelActivation);
        }

        // ------------------------------------------------------------------ Command handlers

        private void HandleBuy(JToken _)
        {
            Log.Info("Opening buy page");
            // With shell execution the URL is handed to the system's registered handler, normally
            // the default browser, instead of being started as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName        = "https://vendor.example/desktop/buy",
                UseShellExecute = true
            });
        }

        private void HandleDeactivate(JToken _)
        {
            Log.Info("Deactivate license requested");
            // Queued on the WPF dispatcher because it closes windows and shows a dialog; with no
            // Application the request is dropped. The returned operation is not awaited, so errors
            // surface only through the catch in DeactivateAsync.
            Application.Current?.Dispatcher.InvokeAsync(DeactivateAsync);
        }

        private async Task DeactivateAsync()
        {
            try
            {
                if (_licenseActivator != null)
                {
                    // The await keeps the dispatcher context, so the window and dialog steps below
                    // continue on the UI thread.
                    await _licenseActivator.Deactivate();
                }

                // Restart through the onboarding flow so the UX matches the
                // no-license case.
                WeakReferenceMessenger.Default.Send(new CloseAllShellsMessage());
                var onboarding = ResolveService<IOnboardingDialogService>();
                // If the onboarding service cannot be resolved, the shells are still closed but no
                // dialog appears.
                onboarding?.ShowActivationDialogForm();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to deactivate license", ex);
            }
        }

        private void HandleActivate(JToken token)
        {
            // A null token gives an empty key. Only the key length is logged, never the key
            // itself.
            var key = token?.ToString() ?? string.Empty;
            Log.Info($"License activation requested (key length {key.Length})");

            // Verifying is pushed before the background task starts, so the UI shows progress at
            // once and any earlier error text is cleared.
            _activationContext.Step = "verifying";
            _activationContext.Error = string.Empty;
            Binder.PushSetting("licensing.activationStep");
            Binder.PushSetting("licensing.activationError");

            // The task is discarded, so every failure has to be caught inside it; the catch below
            // turns any exception into the error step.
            _ = Task.Run(async () =>
            {
                try
                {
                    if (_licenseActivator == null)
                    {
                        _activationContext.Step = "error";
                        _activationContext.Error = "License service unavailable";
                        Binder.PushSetting("licensing.activationStep");
                        Binder.PushSetting("licensing.activationError");
                        return;
                    }

                    // With ConfigureAwait(false) the continuation stays on the thread pool, so the
                    // pushes that follow also run off the UI thread.
                    var response = await _licenseActivator.Activate(key, ProductKeyOrigin.Manual).ConfigureAwait(false);

                    if (response == null || !response.IsSuccess)
                    {
                        _activationContext.Step = "error";
                        // Uses the activator's friendly message when there is one; a null response
                        // or a null message falls back to the generic text.
                        _activationContext.Error = response?.FriendlyErrorMessage ?? "Activation failed. Check your key and try again.";
                        Binder.PushSetting("licensing.activationStep");
                        Binder.PushSetting("licensing.activationError");
                        return;
                    }

                    // Error is not pushed on success; it still holds the empty string set before
                    // the task began.
                    _activationContext.Step = "success";
                    Binder.PushSetting("licensing.activationStep");

                    // Notify any subscribers of the completed activation.
                    var completion = ResolveService<ActivationCompletion>();
                    // Completion is signalled only after the success step has been pushed; an
                    // unresolved ActivationCompletion skips the signal.
                    completion?.Complete();
                }
                catch (Exception ex)
                {
                    Log.Error("License activation failed", ex);
                    _activationContext.Step  = "error";
                    _activationContext.Error = ex.Message;
                    Binder.PushSetting("licensing.activationStep");
                    Binder.PushSetting("licensing.activationError");
                }
            });
        }

        private void HandleCancelActivation(JToken _)
        {
            Log.Info("License activation cancelled");
            // Returns the UI to key entry. An activation task already in flight is not cancelled
            // and still writes its own step when it finishes.
            _activationContext.Step  = "enter";
            _activationContext.Error = string.Empty;
            Binder.PushSetting("licensing.activationStep");
            Binder.PushSetting("licensing.activationError");
        }
    }
}
