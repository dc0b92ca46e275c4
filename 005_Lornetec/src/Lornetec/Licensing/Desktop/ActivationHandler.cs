using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Licensing.Desktop
{
    /// <summary>
    /// Configuration for <see cref="ActivationHandler"/> that provides
    /// callbacks for activation success and lookup of the currently-activated key.
    /// </summary>
    public class ActivationHandlerConfig
    {
        /// <summary>
        /// Invoked when an activation succeeds; the argument
        /// is the product key that was activated.
        /// </summary>
        public Action<string>? OnActivationSuccess { get; set; }

        /// <summary>
        /// Provides the product key that is currently active on the license store,
        /// or null if no key is activated. Used to avoid re-activating a key
        /// that is already active with a potentially different policy.
        /// </summary>
        public Func<string?>? GetActivatedProductKeyFunc { get; set; }

        /// <summary>
        /// Given an activation's policy type, it returns true iif renewal must be attempted for it.
        /// </summary>
        public Func<PolicyType, bool>? ShouldAttemptRenewal { get; set; }
    }

    /// <summary>
    /// Handles license activation and renewal logic for desktop applications.
    /// Attempts to activate with all available product keys (group policy and user settings),
    /// and handles automatic renewal for eligible license types.
    /// </summary>
    public class ActivationHandler
        : ILicenseRecoveryHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ActivationHandler));

        private LicenseValidator LicenseValidator { get; }
        private IProductKeyReader RegistryReader { get; }
        private ActivationHandlerConfig Config { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="ActivationHandler"/>.
        /// </summary>
        public ActivationHandler(
            LicenseValidator licenseValidator,
            IProductKeyReader registryReader,
            ActivationHandlerConfig config
            )
        {
            LicenseValidator = licenseValidator ?? throw new ArgumentNullException(nameof(licenseValidator));
            RegistryReader = registryReader ?? throw new ArgumentNullException(nameof(registryReader));
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Attempts to restore a valid license in the background by activating with the available product keys.
        /// </summary>
        public Task TryBackgroundRecovery()
        {
            return HandleActivation();
        }

        /// <summary>
        /// Loads all product keys and attempts to activate with them.
        /// </summary>
        public async Task HandleActivation()
        {
            // Materialised once so the emptiness check and the activation loop see the same set of
            // keys.
            var productKeyPairs = RegistryReader.GetProductKeys().ToList();

            // An empty key list is logged at Info, and a list where every key failed at Warn.
            if (productKeyPairs.Any())
            {
                var result = await TryActivateWithKeysAsync(productKeyPairs).ConfigureAwait(false);
                if (!result)
                {
                    Log.Warn("No valid product keys found in group policy or user settings");
                }
            }
            else
            {
                Log.Info("No product keys found in group policy or user settings");
            }
        }

        /// <summary>
        /// Checks if renewal is needed and performs it if necessary.
        /// </summary>
        public Task CheckIfRenew()
        {
            return CheckIfRenew(false);
        }

        /// <summary>
        /// Checks if renewal is needed and performs it if necessary.
        /// </summary>
        public async Task CheckIfRenew(bool silent)
        {
            try
            {
                var activatedProductKey = Config.GetActivatedProductKeyFunc?.Invoke();
                var productKeyPairs = RegistryReader.GetProductKeys()
                    .Where(pair => {
                        // When no ShouldAttemptRenewal callback is configured, every policy type
                        // is eligible.
                        if (Config.ShouldAttemptRenewal != null && !Config.ShouldAttemptRenewal(pair.PolicyType)) {
                            return false;
                        }

                        // Pairs with the default policy type are never renewed, and neither is the
                        // key already active, so that an active key is not re-activated under a
                        // different policy.
                        return pair.PolicyType != default
                            && (activatedProductKey == null
                                || !pair.ProductKey.EqualIgnoringCase(activatedProductKey));
                    })
                    .ToList();

                if (productKeyPairs.Count > 0)
                {
                    await TryActivateWithKeysAsync(productKeyPairs).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                ExceptionsPubSub.Instance.RequestHandling(e);
            }
        }

        /// <summary>
        /// Attempts to activate with the provided product key pairs.
        /// </summary>
        /// <returns>True if any attempt succeeded; otherwise, false.</returns>
        private async Task<bool> TryActivateWithKeysAsync(List<ProductKeyPair> productKeyPairs)
        {
            var attemptedProductKeys = new List<string>();

            foreach (var pair in productKeyPairs)
            {
                var policyType = pair.PolicyType;
                string? key = pair.ProductKey;

                try
                {
                    // The same key can appear under several policy types; each distinct key is
                    // sent to the server at most once per call.
                    if (attemptedProductKeys.Contains(key))
                    {
                        // Only the last four characters are logged; keys of four characters or
                        // fewer are fully masked as "****".
                        var suffix = key.Length > 4 ? $"****{key.Substring(key.Length - 4)}" : "****";
                        Log.Debug($"Skipped key ({suffix}, {policyType}) because we have already attempted to activate it.");
                        continue;
                    }

                    attemptedProductKeys.Add(key);

                    Log.Debug("Trying to activate the app...");
                    var available = await LicenseValidator.Activate(key, true, policyType).ConfigureAwait(false);
                    // A null result or a failed result is not final; the loop moves on to the next
                    // key.
                    if (available != null && available.IsSuccess)
                    {
                        Config.OnActivationSuccess?.Invoke(key);
                        Log.Info($"Successfully activated with product key from {policyType}");
                        return true;
                    }

                    // A connection failure ends the whole attempt, since the remaining keys would
                    // hit the same unreachable server.
                    if (available != null
                        && available.ErrorType is ActivationErrorType.CouldNotConnect)
                    {
                        Log.Warn($"Could not connect to activation server for key from {policyType}");
                        return false;
                    }

                    Log.Warn($"Group policy license check did not finish successfully due to {available?.FriendlyErrorMessage}");
                }
                catch (Exception e)
                {
                    Log.Error("Activation failed.", e);
                    ExceptionsPubSub.Instance.RequestHandling(e);
                    // Continue with next key
                }
            }

            Log.Warn("All product keys attempted, but none were successful");
            return false;
        }
    }
}
