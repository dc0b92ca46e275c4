/*
 * Activates the application from product keys given by the product key reader, trying each
 * distinct key in turn until one succeeds. HandleActivation, TryBackgroundRecovery and
 * CheckIfRenew each pass a key list to ActivateClientAsync, which owns the loop. They differ in
 * which keys they pass and in whether failures are shown. HandleActivation launches the main UI,
 * with null and the launch source, only when there are no keys or none activates.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.CompareTool.Configuration;
using Lornetec.Culture;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using Lornetec.Licensing.Desktop;
using Lornetec.Utilities.NetFramework;
using Lornetec.CompareTool.Notifications;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareTool.Activation;

public class ActivationHandler : IActivationHandler, ILicenseRecoveryHandler
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ActivationHandler));
    private readonly IMainUiLauncher _mainUiLauncher;
    private readonly INotificationManager _notificationManager;
    private readonly LicenseFeatureGate _licenseFeatureGate;
    private readonly LicenseValidator _licenseValidator;
    private readonly IProductKeyReader _productKeyReader;

    public ActivationHandler(LicenseValidator licenseValidator, INotificationManager notificationManager,
        IMainUiLauncher mainUiLauncher, LicenseFeatureGate licenseFeatureGate,
        IProductKeyReader productKeyReader)
    {
        _licenseValidator = licenseValidator;
        _notificationManager = notificationManager;
        _mainUiLauncher = mainUiLauncher;
        _licenseFeatureGate = licenseFeatureGate;
        _productKeyReader = productKeyReader;
    }

    public async Task HandleActivation(SessionLaunchSource launchSource)
    {
        // ToList gives ActivateClientAsync the List it requires, and it lets Any and the loop work
        // on one snapshot of the keys.
        var productKeyPairs = _productKeyReader.GetProductKeys().ToList();
        if (productKeyPairs.Any())
        {
            var activated = await ActivateClientAsync(productKeyPairs).ConfigureAwait(false);
            if (!activated)
            {
                _mainUiLauncher.Launch(null, launchSource);
            }
        }
        else
        {
            _mainUiLauncher.Launch(null, launchSource);
        }
    }

    /// <summary>
    /// Called from a background when the app is running to recover a license
    /// from group policy.  Does not spam the user with error balloons if
    /// something goes wrong.
    /// </summary>
    public async Task TryBackgroundRecovery()
    {
        var productKeyPairs = _productKeyReader.GetProductKeys().ToList();

        if (!productKeyPairs.Any())
        {
            Logger.Info("No product keys found in group policy or user settings");
            return;
        }

        // Silent mode suppresses both the key-type error balloon and the final failure balloon, so
        // on this path failures are only logged.
        var activated = await ActivateClientAsync(productKeyPairs, silent: true).ConfigureAwait(false);
        if (!activated)
        {
            Logger.Warn("Background license recovery did not activate any product key");
        }
    }

    public Task CheckIfRenew()
    {
        return CheckIfRenew(false);
    }

    public async Task CheckIfRenew(bool silent)
    {
        try
        {
            // Renewal is skipped entirely while group policy is the activation policy in use.
            if (Settings.ActivationPolicyUsed.Value != PolicyType.GroupPolicy)
            {
                var activatedKey = SensitiveConfigurationRegistry.ActivatedProductKey.Value;
                // Demo keys and the key already stored as activated are dropped, so renewal only
                // tries other keys; for example, with K1 activated and keys K1, K2 (demo) and K3,
                // only K3 is tried.
                var productKeyPairs = _productKeyReader
                    .GetProductKeys()
                    .Where(pair => pair.PolicyType != PolicyType.Demo
                                   && !pair.ProductKey.EqualIgnoringCase(activatedKey))
                    .ToList();

                if (productKeyPairs.Count > 0)
                {
                    await ActivateClientAsync(productKeyPairs, silent).ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and passed to RequestHandling instead of propagating, so the
            // returned task completes normally.
            Logger.Error(ex);
            ex.RequestHandling();
        }
    }

    /// <summary>
    /// Returns true on the first successful activation. Returns false on the first KeyType error,
    /// or once every key has failed.
    /// </summary>
    private async Task<bool> ActivateClientAsync(System.Collections.Generic.List<ProductKeyPair> productKeyPairs, bool silent = false)
    {
        var usedKeys = new System.Collections.Generic.List<string>();
        foreach (var productKeyPair in productKeyPairs)
        {
            var policyType = productKeyPair.PolicyType;
            var productKey = productKeyPair.ProductKey;

            // Each key is tried once, compared with case-sensitive string equality; for keys K1,
            // K1 and K2, the second K1 is skipped even if its policy type differs.
            if (usedKeys.Contains(productKey))
            {
                Logger.Debug($"Skipped key ({policyType}) because we have already attempted to activate it.");
                continue;
            }

            usedKeys.Add(productKey);

            try
            {
                Logger.Debug("Trying to activate the app...");
                var response = await _licenseValidator.Activate(productKey, true, policyType).ConfigureAwait(false);
                // The property pattern is false for a null response, so a null response, like any
                // failure other than KeyType, is only logged and the next key is tried.
                if (response is { IsSuccess: true })
                {
                    ClearSituationalNotifications();
                    _licenseFeatureGate.Setup();
                    return true;
                }

                // A KeyType error returns false at once and leaves any later keys untried.
                if (response is { ErrorType: ActivationErrorType.KeyType })
                {
                    if (!silent)
                    {
                        _notificationManager.SetFailedKey(productKey);
                        DisplayError(response.FriendlyErrorMessage ?? string.Empty);
                    }
                    return false;
                }

                Logger.Warn($"Group policy license check did not finish successfully due to {response?.FriendlyErrorMessage}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Activation failed.", ex);
                ex.RequestHandling();
            }
        }

        // This point is reached only when every key was skipped, failed without a KeyType error,
        // or threw.
        if (!silent)
        {
            DisplayError(Messages.Error_BackgroundActivationFailed);
        }
        return false;
    }

    private void ClearSituationalNotifications()
    {
        _notificationManager.CleanupState();
    }

    private void DisplayError(string message)
    {
        // The same message and the fixed title go both to a balloon and to the activation
        // notification change.
        var title = "Activation error";
        _notificationManager.ShowBalloonMessage(message, title, NotificationType.Error);
        _notificationManager.TriggerActivationNotificationChange(message, title, NotificationType.Error);
    }
}
