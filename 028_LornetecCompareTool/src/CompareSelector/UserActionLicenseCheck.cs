using System;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.Licensing.Validation;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Checks the licence when the user starts an action from the compare selector (opening settings,
/// opening a project file, starting a comparison). The licence is validated again on every call,
/// so an activation made in the meantime takes effect at once; when it is not valid the
/// activation dialog is shown and the action does not go ahead.
/// </summary>
public class UserActionLicenseCheck
{
    private readonly IOfflineLicenseValidator _licenseValidator;
    private readonly IOnboardingDialogService _onboardingDialogService;
    private readonly Func<LicensedFeatures> _licensedFeatures;

    public UserActionLicenseCheck(
        IOfflineLicenseValidator licenseValidator,
        IOnboardingDialogService onboardingDialogService,
        Func<LicensedFeatures> licensedFeatures)
    {
        _licenseValidator = licenseValidator;
        _onboardingDialogService = onboardingDialogService;
        _licensedFeatures = licensedFeatures;
    }

    /// <summary>
    /// True when the licence is valid; otherwise shows the activation dialog and returns false.
    /// </summary>
    public bool Allows()
    {
        if (_licenseValidator.Validate().Status == LicenseStatus.Valid)
        {
            return true;
        }

        _onboardingDialogService.ShowActivationDialogForm();
        return false;
    }

    /// <summary>
    /// A project file opens its comparison in the viewer, so it needs a valid licence.
    /// </summary>
    public bool AllowsProjectFile() => Allows();

    /// <summary>
    /// A valid licence, and an output the licence (and machine and policy) give access to.
    /// </summary>
    public bool AllowsComparison(ComparisonOutput comparisonOutput) =>
        Allows() && _licensedFeatures().IsOutputAccessible(comparisonOutput);
}
