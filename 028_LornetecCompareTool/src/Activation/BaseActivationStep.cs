/*
 * Shared base for the activation wizard steps. It holds the product key and enables Next only
 * while the key is well-formed and no activation is running. Activate calls the license activator.
 * On success it reads the validated license into ActivationDetails and redirects the transition to
 * the summary step; on failure it aborts the transition. Either way the details go into the shared
 * context under "ActivationDetails". Trial usage is read from the activation settings by product
 * ID.
 */
extern alias activation;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.AppInsights;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.ExceptionHandling;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF;
using log4net;

namespace Lornetec.CompareTool.Activation;

[ObfuscationAttribute(Feature = "renaming", Exclude = true)]
public class BaseActivationStep : StepViewModelBase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(BaseActivationStep));

    private readonly ILicenseActivator licenseActivator;
    private readonly IOfflineLicenseValidator licenseValidator;
    private readonly IDispatcherWrapper dispatcherWrapper;
    private readonly IDialogService dialogService;
    private readonly ILicenseActivationSettings activationSettings;

    private bool isOnline;

    private string productKey;
    private bool isActivating;

    protected BaseActivationStep(
        ILicenseActivator licenseActivator,
        IOfflineLicenseValidator licenseValidator,
        IDispatcherWrapper dispatcherWrapper,
        IDialogService dialogService,
        ILicenseActivationSettings activationSettings
    )
    {
        this.licenseActivator = licenseActivator;
        this.licenseValidator = licenseValidator;
        this.dispatcherWrapper = dispatcherWrapper;
        this.dialogService = dialogService;
        this.activationSettings = activationSettings;
        nextCmd = new SafeCommand(Next, CanExecute);
        backCmd = new SafeCommand(Back);
    }

    /// <summary>
    /// A trial counts as used when its stored setting for that product ID is non-empty.
    /// </summary>
    public bool WasProTrialUsed => !string.IsNullOrEmpty(activationSettings.GetTrialSettingForProductId("lornetec-legal"));
    public bool WasStandardTrialUsed => !string.IsNullOrEmpty(activationSettings.GetTrialSettingForProductId("lornetec-compare"));

    public bool WasTrialUsed => WasProTrialUsed || WasStandardTrialUsed; 

    public bool IsActivating
    {
        get => isActivating;
        private set
        {
            isActivating = value;
            OnPropertyChanged(nameof(IsActivating));
            OnPropertyChanged(nameof(CanExecute));
        }
    }

    public string ProductKey
    {
        get => productKey;
        set
        {
            productKey = value;
            OnPropertyChanged(nameof(ProductKey));
            OnPropertyChanged(nameof(NextCmd));
        }
    }

    private readonly SafeCommand nextCmd;

    public SafeCommand NextCmd => nextCmd;

    private readonly SafeCommand backCmd;

    public SafeCommand BackCmd => backCmd;

    private void Next()
    {
        TransitionController.NextStepCommand.Execute(this);
    }

    private void Back()
    {
        TransitionController.PreviousStepCommand.Execute(this);
    }

    protected async Task<bool> Activate(
        TransitionContext transitionContext,
        string productKey,
        ActivationDetails activationDetails = null
    )
    {
        // A blank key, or a run already in progress, stops the transition. The base handler is
        // called here, and returning true tells the caller not to call it again.
        if (string.IsNullOrWhiteSpace(productKey) || IsActivating)
        {
            transitionContext.AbortTransition = true;

            await base.OnTransitedFrom(transitionContext).ConfigureAwait(false);

            return true;
        }

        IsActivating = true;
        // A details object passed in by the caller is filled in place; otherwise a new one is
        // created.
        activationDetails ??= new ActivationDetails();

        using (new TelemetryBenchmark(Instance_RequestPerformance))
        {
            // isOnline is a field that is set inside the benchmark scope, so the telemetry
            // callback below can report the outcome of this attempt.
            isOnline = await ActivateOnline(productKey).ConfigureAwait(false);
        }

        if (isOnline)
        {
            var licenseSnapshot = licenseValidator.Validate();

            activationDetails.ProductKey = productKey;
            // Product and customer name are asserted non-null before they go into the details that
            // the summary step displays.
            activationDetails.ProductName = licenseSnapshot.Product.AssertNotNull();
            activationDetails.ProductFor = licenseSnapshot.CustomerName.AssertNotNull();
            activationDetails.IsTrial = licenseSnapshot.IsTrial;
            activationDetails.LicenseRemaining = GetDaysUntilExpiration(licenseSnapshot);

            // First throws if no step index is named SummaryStep; the key of the match becomes the
            // transition target.
            var transitionTarget = transitionContext.StepIndices
                .First(x => x.Value == nameof(ActivationFlow.SummaryStep))
                .Key;

            transitionContext.TransitToStep = transitionTarget;
        }
        else
        {
            transitionContext.AbortTransition = true;
        }

        transitionContext.SharedContext["ActivationDetails"] = activationDetails;

        IsActivating = false;

        // Returning false means the base handler has not been called, and calling it is left to
        // the caller.
        return false;

        static int? GetDaysUntilExpiration(LicenseSnapshot licenseData)
        {
            if (licenseData.ExpiresOnUtc is not DateTime expiration)
            {
                return null;
            }

            // Partial days round up: an expiry 36 hours ahead is 1.5 days and is reported as 2. A
            // license with no expiry date gives null, which the summary step shows as perpetual.
            return (int)Math.Ceiling((expiration - DateTimeProvider.UtcNow).TotalDays);
        }

        void Instance_RequestPerformance(TimeSpan obj)
        {
            // Telemetry errors are handed to the exception hub and do not propagate out of this
            // callback.
            try
            {
                TrackInsightsPubSub.Instance.RefreshSystemInfo();

                var dependencyTelemetry = LoggingDtoBuilder.BuildForActivation(obj.TotalSeconds, isOnline);

                TrackInsightsPubSub.Instance.TrackCustomRequest(dependencyTelemetry);
            }
            catch (Exception exception)
            {
                ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Error);
            }
        }
    }

    protected static bool IsProductKeyValid(string productKey)
    {
        // A key is well-formed when it is non-blank, at least 29 characters long and does not end
        // in an underscore. A 28-character key fails, and so does a 29-character key ending in
        // '_'.
        return !string.IsNullOrWhiteSpace(productKey)
               && productKey.Length >= 29
               && !productKey.EndsWithMatchingCase("_");
    }

    private bool CanExecute() => IsProductKeyValid(ProductKey) && !IsActivating;

    private async Task<bool> ActivateOnline(string productKey)
    {
        try
        {
            var result = await licenseActivator.Activate(productKey, ProductKeyOrigin.Manual).ConfigureAwait(false);

            if (result is null
                || !result.IsSuccess)
            {
                // The warning goes through the dispatcher because the awaits use
                // ConfigureAwait(false), so this code may not be running on the UI thread. A null
                // result shows an empty message.
                dispatcherWrapper.Run(() =>
                {
                    var message = result?.FriendlyErrorMessage ?? string.Empty;
                    dialogService.Warn(message, GetType());
                });

                return false;
            }

            return true;
        }
        catch (Exception exception)
        {
            // Exceptions are logged and reported without any dialog, and the method then returns
            // false, just as a failed activation does.
            Log.Error("Activation failed.", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Error);
        }

        return false;
    }
}
