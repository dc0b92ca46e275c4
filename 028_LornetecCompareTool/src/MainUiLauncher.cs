/*
 * Opens the comparison selector only after the terms have been accepted and the offline licence
 * validates; otherwise it shows the terms or activation dialog instead. Accepting the terms raises
 * an event that reruns the launch, which then checks the licence. Both public Launch overloads
 * funnel into one private method, which also records a session-tracking entry once the selector
 * has opened.
 */
#region usings

using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing.Validation;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.TermsAndConditions;
using log4net;
using System;
using System.Runtime.CompilerServices;

#endregion

namespace Lornetec.CompareTool;

public class MainUiLauncher : IMainUiLauncher
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MainUiLauncher));
    private readonly IShellManager _shellManager;
    private readonly IOnboardingDialogService _onboardingDialogService;
    private readonly ISettingsFacade _settingsFacade;
    private readonly ITermsAndConditionsDialogService _termsAndConditionsDialogService;
    private readonly IOfflineLicenseValidator _licenseValidator;

    public MainUiLauncher(
        IOfflineLicenseValidator licenseValidator,
        IOnboardingDialogService onboardingDialogService,
        ITermsAndConditionsDialogService termsAndConditionsDialogService,
        ISettingsFacade settingsFacade,
        IShellManager shellManager)
    {
        _licenseValidator = licenseValidator;
        _onboardingDialogService = onboardingDialogService;
        _termsAndConditionsDialogService = termsAndConditionsDialogService;
        _settingsFacade = settingsFacade;
        _shellManager = shellManager;
        _termsAndConditionsDialogService.OnUserAcceptedTheTerms += _termsAndConditionsDialogService_OnUserAcceptedTheTerms;
    }

    public void Launch(IComparisonLauncherParams? launcherParams = null,
        SessionLaunchSource launchSource = SessionLaunchSource.Default)
    {
        Launch(launcherParams, launchSource, null);
    }

    public void Launch(SessionLaunchSource launchSource, Action onShown)
    {
        Launch(null, launchSource, onShown);
    }

    private void Launch(IComparisonLauncherParams? launcherParams,
        SessionLaunchSource launchSource, Action? onShown)
    {
        Log.Info($"Launching comparison UI (Args: {launcherParams?.ForLog() ?? "none"}");

        // Tracks whether the selector actually opened, so the finally block still calls onShown
        // when the terms or activation dialog was shown instead, or when opening threw.
        var opened = false;
        try
        {
            if (EnsureCanCompare())
            {
                var sessionId = _shellManager.OpenCompareSelector(launcherParams, onShown);
                opened = true;
                // Uses the enum name as the source label, together with the session id returned by
                // the shell.
                var loggingDto = LoggingDtoBuilder.BuildForNewSelectorSession(launchSource.ToString(), sessionId);
                TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
            }
        }
        finally
        {
            if (!opened) onShown?.Invoke();
        }
    }

    public bool EnsureCanCompare()
    {
        // Terms come first: while they are unaccepted the licence is not validated and only the
        // terms dialog opens.
        if (!_settingsFacade.WasTcAccepted)
        {
            OpenTermsForm();
            return false;
        }

        if (_licenseValidator.Validate().Status != LicenseStatus.Valid)
        {
            _onboardingDialogService.ShowActivationDialogForm();
            return false;
        }

        return true;
    }

    private void _termsAndConditionsDialogService_OnUserAcceptedTheTerms(object? sender, EventArgs e)
    {
        // Reruns the full gate, so an invalid licence now leads to the activation dialog rather
        // than the selector.
        Launch(null, SessionLaunchSource.Default);
    }

    private void OpenTermsForm()
    {
        _termsAndConditionsDialogService.Launch();
    }
}
