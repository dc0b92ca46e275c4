using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CompareSelector.Messages;
using Lornetec.CompareTool.ComparisonInputValidation;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// ViewModel for the comparison output type selector.
/// Manages the dropdown that lets users choose the comparison output type.
/// </summary>
public sealed class ComparisonOutputSelectorViewModel : ObservableRecipient, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonOutputSelectorViewModel));

    internal const string CannotCompareSelectedFiles = "Cannot compare using this type for selected files.";

    // The ViewModel whose Layout is considered when determining valid comparison output types.
    private readonly CompareSelectorViewModel _compareSelectorViewModel;

    // The UI settings provider for updating output settings
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;

    // Indicates the available product features.
    private readonly Func<LicensedFeatures> _licensedFeatures;

    private readonly ICompareSelectorSessionMessenger _msgRegistrar;

    private readonly SettingsState _settingsState;

    // Tracks whether the current output selection was made explicitly by the user in this session,
    // as opposed to being derived from the persisted default. When set, selector refreshes
    // keep the caret on the user's chosen output as long as it is still enabled.
    private ComparisonOutput? _sessionComparisonOutputType;

    // The last resolved default, used to log only when the resolution changes.
    private ComparisonOutputDefaultResolution _lastAppliedDefault;

    private readonly ObservableCollection<OutputOption> _outputOptions;
    private OutputOption _selectedOption;
    private string _fallbackHint;

    public ComparisonOutputSelectorViewModel(
        CompareSelectorViewModel compareSelectorViewModel,
        IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures,
        ICompareSelectorSessionMessenger sessionMessenger,
        SettingsState settingsState)
    {
        _compareSelectorViewModel = compareSelectorViewModel;
        _desktopSettingsProvider = desktopSettingsProvider;
        _licensedFeatures = licensedFeatures;
        _msgRegistrar = sessionMessenger;
        _settingsState = settingsState;

        _outputOptions = new ObservableCollection<OutputOption>(CreateOutputOptions());
        // The selection is set directly, without SetSelectedOption, so no change message is
        // broadcast during construction.
        _selectedOption = ResolveInitialOption();

        // Disable invalid options whenever the selected documents change.
        _msgRegistrar.Register<ComparisonOutputSelectorViewModel, CompareSelectorDocumentChangedMessage>(this, static (recipient, _) => recipient.Revalidate());

        compareSelectorViewModel.PropertyChanged += CompareSelectorViewModel_PropertyChanged;

        // Validation reaches into child view models of the parent, which may still be unassigned
        // during construction. Failing here only leaves every option enabled until the next
        // revalidation.
        try
        {
            DisableInvalidOptions();
        }
        catch (Exception ex)
        {
            // Init order: parent VM may be constructed before its child VMs are assigned.
            Log.Warn("Initial DisableInvalidOptions skipped — parent not fully initialized yet.", ex);
        }
    }

    /// <summary>
    /// Creates the OutputOption items for the dropdown, filtered by available product features.
    /// </summary>
    private IEnumerable<OutputOption> CreateOutputOptions() =>
        ComparisonOutputCatalog.Accessible(_licensedFeatures())
            .Select(output => new OutputOption(output) { DisplayValue = ComparisonOutputCatalog.Label(output) });

    /// <summary>
    /// Determines if this should be visible at all to the end user.
    /// </summary>
    public bool IsVisible
    {
        get => _licensedFeatures().OutputSectionVisible;
    }

    /// <summary>
    /// Gets the dropdown options to display in order of preference.
    /// </summary>
    public ObservableCollection<OutputOption> OutputOptions => _outputOptions;

    /// <summary>
    /// Gets the intended comparison output: the user's pick in this session, or otherwise the resolved default.
    /// </summary>
    public ComparisonOutput IntendedOutput
    {
        get => _sessionComparisonOutputType ?? ResolveComparisonOutputType();
    }

    /// <summary>
    /// Gets or sets the currently selected comparison output option.
    /// Setting this to null or to the current option does nothing.
    /// </summary>
    public OutputOption OutputSelected
    {
        get => _selectedOption;
        set
        {
            if (value is null || value == _selectedOption)
                return;

            // Track the explicit selection for this session.
            _sessionComparisonOutputType = value.ComparisonOutput;

            if (value.IsEnabled)
                ApplyOutputSelection(value.ComparisonOutput);
            // Realign even after a valid pick. If the picked option is disabled, this moves the
            // caret to a fallback and raises the hint explaining why.
            RevalidateAndAlignSelection();
        }
    }

    /// <summary>
    /// Gets the notice describing why the visible selection differs from the user's intended output, or
    /// null when the visible selection matches the intended output.
    /// </summary>
    public string FallbackHint
    {
        get => _fallbackHint;
        private set
        {
            if (SetProperty(ref _fallbackHint, value))
                OnPropertyChanged(nameof(HasFallbackHint));
        }
    }

    /// <summary>
    /// Gets whether <see cref="FallbackHint"/> carries text to display.
    /// </summary>
    public bool HasFallbackHint => !string.IsNullOrWhiteSpace(_fallbackHint);

    /// <summary>
    /// Sets the selected option and broadcasts the change to other parts of the application.
    /// </summary>
    private void SetSelectedOption(OutputOption option)
    {
        // SetProperty returns false when the option is unchanged, so the message is sent only on a
        // real change. Repeated revalidation therefore does not flood listeners.
        if (!SetProperty(ref _selectedOption, option, nameof(OutputSelected)))
            return;

        // Broadcast the change to other parts of the application
        _msgRegistrar.Send(new CompareSelectorOutputChangedMessage { NewOutput = option.ComparisonOutput });
    }

    private void ApplyOutputSelection(ComparisonOutput output)
    {
        if (!ShouldPersistUserSelectionAsDefault())
            return;

        // Write when no explicit default exists yet, even if the effective value already equals
        // the output. The explicit flag is what makes the pick stick.
        if (!_desktopSettingsProvider.HasExplicitDefaultComparisonOutput || _desktopSettingsProvider.DefaultComparisonOutput != output)
        {
            _desktopSettingsProvider.DefaultComparisonOutput = output;
            // The key names the persisted setting, so other settings views reload it. It has to
            // match the key those views listen for.
            _settingsState.TriggerExternalSettingChanged("general.defaultComparisonType");
        }
    }

    /// <summary>
    /// Whether the user's choice is written back to the default-comparison-type setting: only when the
    /// administrator does not enforce the default and the default follows the user's preference.
    /// </summary>
    private bool ShouldPersistUserSelectionAsDefault() =>
        _desktopSettingsProvider.AdminDefaultComparisonOutputStrategy != AdminComparisonOutputStrategy.Enforce
        && _desktopSettingsProvider.DefaultComparisonOutputStrategy == ComparisonOutputStrategy.RememberLast;

    /// <summary>
    /// Returns the comparison output implied by the persisted default and the current license.
    /// The resolution is logged only when it differs from the previous one.
    /// </summary>
    private ComparisonOutput ResolveComparisonOutputType()
    {
        var resolution = ComparisonOutputDefaultResolver.Resolve(
            ComparisonOutputDefaults.From(_desktopSettingsProvider),
            ComparisonOutputCatalog.AccessibilityProbe(_licensedFeatures()));

        // IntendedOutput calls this on every revalidation, so logging only on change keeps the log
        // from repeating the same resolution.
        if (!resolution.Equals(_lastAppliedDefault))
        {
            _lastAppliedDefault = resolution;
            Log.Info($"Comparison type default resolved: {resolution}");
        }

        return resolution.Resolved;
    }

    public OutputOption FindOption(ComparisonOutput output)
        => OutputOptions.FirstOrDefault(option => option.ComparisonOutput == output);

    /// <summary>
    /// Sets the caret to the requested output type, validating that the output type is available.
    /// </summary>
    /// <returns>True if validation was successful.</returns>
    public bool TrySetComparisonOutput(ComparisonOutput output)
    {
        var option = FindOption(output);
        if (option is null)
        {
            Log.Warn($"Tried to set comparison output type to {output}, but that option is not available from the drop down.");
            return false;
        }

        _sessionComparisonOutputType = output;
        RevalidateAndAlignSelection();

        return true;
    }

    /// <summary>
    /// Drops the user's session pick so the selection re-resolves from settings.
    /// </summary>
    public void ResetSessionSelection()
    {
        _sessionComparisonOutputType = null;
        RevalidateAndAlignSelection();
    }

    /// <summary>
    /// Resolves the option the dropdown should open on, from persisted comparison-type preferences and
    /// license availability. Never throws and never returns null: if preference resolution fails or finds
    /// nothing, the caret falls back to the first option the license allows, and otherwise to a disabled option.
    /// </summary>
    private OutputOption ResolveInitialOption()
    {
        try
        {
            var preferred = FindOption(ResolveComparisonOutputType());
            if (preferred is not null)
                return preferred;

            Log.Warn("Resolved default comparison type is not offered by this installation; using the first available type.");
        }
        catch (Exception ex)
        {
            Log.Warn("Could not resolve the default comparison type; using the first available type.", ex);
        }

        var firstAvailable = OutputOptions.FirstOrDefault();
        if (firstAvailable is not null)
            return firstAvailable;

        Log.Error("No comparison type is available to this installation; the selector has nothing to offer.");
        // Placeholder option kept outside OutputOptions and disabled, so callers always get a
        // non-null OutputSelected even with an empty licence.
        return new OutputOption(ComparisonOutput.RedlineDocx) { DisplayValue = ComparisonOutputCatalog.Label(ComparisonOutput.RedlineDocx), IsEnabled = false, ToolTip = CannotCompareSelectedFiles };
    }

    /// <summary>
    /// Updates the <see cref="_outputOptions"/> collection in place: removes options that are no longer
    /// offered and inserts new ones at their position in the new list.
    /// </summary>
    private void UpdateOutputOptions(List<OutputOption> newOptionList)
    {
        // ToList copies the stale options first, because removing from the ObservableCollection
        // while enumerating it would throw.
        _outputOptions.Where(opt => !newOptionList.Contains(opt)).ToList().ForEach(opt => OutputOptions.Remove(opt));
        // Insert at each option's index in the new list, after the removals above, so surviving
        // options keep their instances and new ones land at their target slot. This assumes
        // OutputOption equality matches options that stand for the same output, otherwise every
        // refresh would replace the whole list.
        newOptionList.SelectWithIndex(0).Where(opt => !OutputOptions.Contains(opt.Item1)).ForEach(opt => OutputOptions.Insert(opt.Item2, opt.Item1));

        OnPropertyChanged(nameof(OutputOptions));
    }

    /// <summary>
    /// Re-enables all output options before re-validating. Call this when a settings
    /// change requires a full reset of the dropdown state.
    /// </summary>
    private void ResetOutputOptions()
    {
        foreach (var option in OutputOptions)
        {
            option.IsEnabled = true;
            option.ToolTip = null;
        }
    }

    /// <summary>
    /// Re-evaluates the current file types against the selected comparison type and disables any options that would produce an error if chosen.
    /// Returns false if no valid comparison options exist for the current file combination.
    /// </summary>
    private bool DisableInvalidOptions()
    {
        return _compareSelectorViewModel.Layout switch
        {
            ComparisonLayout.Single => DisableInvalidOptions_Single(),
            ComparisonLayout.Pairs => DisableInvalidOptions_Pairs(),
            ComparisonLayout.OneToMany or ComparisonLayout.ManyToOne => DisableInvalidOptions_OneToMany(),
            ComparisonLayout.Timeline => DisableInvalidOptions_Timeline(),
            _ => false,
        };
    }

    private bool DisableInvalidOptions_Single()
    {
        var leftExt = _compareSelectorViewModel.SingleCompareSelectorControlViewModel.LeftFileSelectorControlViewModel.ResolveSingleInputFileExtension();
        var rightExt = _compareSelectorViewModel.SingleCompareSelectorControlViewModel.RightFileSelectorControlViewModel.ResolveSingleInputFileExtension();

        foreach (var option in OutputOptions)
        {
            switch (ComparisonInputValidator.ValidateUserSelection(leftExt, rightExt, option.ComparisonOutput, false))
            {
                case InputValidationSuccess:
                    option.IsEnabled = true;
                    option.ToolTip = null;
                    break;
                case InputValidationFailure failure:
                    option.IsEnabled = false;
                    option.ToolTip = failure.Message;
                    break;
            }
        }

        // Options are still updated when a side is missing, but false tells the hint logic the
        // input is incomplete.
        return leftExt is not null && rightExt is not null;
    }

    private bool DisableInvalidOptions_Pairs()
    {
        var filePair = _compareSelectorViewModel.ComparisonPairsSelectorControlViewModel.FilePairs
            .Where(pair => !pair.IsEmpty)
            .Select(p => p.GetFileExtensions())
            .ToList();

        // comparisonType -> (isValid, validationMessage)
        var validationStates = OutputOptions.ToDictionary(opt => opt.ComparisonOutput, opt => (isValid: true, validationMessage: (string)null));

        foreach (var (leftExt, rightExt) in filePair)
        {
            foreach (var option in OutputOptions)
            {
                // Once an option fails for one pair, it keeps the first failure message, and later
                // pairs are not checked against it.
                if (validationStates[option.ComparisonOutput].isValid)
                {
                    if (ComparisonInputValidator.ValidateUserSelection(leftExt, rightExt, option.ComparisonOutput, true) is InputValidationFailure failure)
                        validationStates[option.ComparisonOutput] = (false, failure.Message);
                }
            }
        }

        // Set the UI based on the validation states.
        foreach (var option in OutputOptions)
        {
            var (isValid, validationMessage) = validationStates[option.ComparisonOutput];
            option.IsEnabled = isValid;
            // A failure with a null message still gets the generic tooltip, so a disabled option
            // always explains itself.
            option.ToolTip = validationMessage ?? (isValid ? null : CannotCompareSelectedFiles);
        }

        // For this pane to be visible, there must be at least 1 pair visible. Therefore, the outcome here is determined by if the comparison is possible on all the various pairs.
        return filePair.Count > 0 && filePair.All(p => p.Item1.HasValue && p.Item2.HasValue);
    }

    private bool DisableInvalidOptions_OneToMany()
    {
        // For this pane to be visible, the reference slot must have a file. Otherwise, no result.
        var oneToManySelector = _compareSelectorViewModel.OneToManySelectorControlViewModel;
        var slotFile = oneToManySelector.ReferenceSlot.File;
        if (slotFile == null)
        {
            // Should probably never happen
            ResetOutputOptions();
            return false;
        }

        var slotExtension = slotFile.GetExtension();
        var otherExtensions = oneToManySelector.ComparisonSlots
            .Where(s => s.IsFileSelected)
            .Select(s => s.File.GetExtension())
            .ToList();
        // No comparison files means the feature isn't in use yet. Returning false suppresses any
        // fallback hint.
        if (otherExtensions.Count == 0)
        {
            // When there are no comparison slot files yet, the user hasn't engaged the feature. Re-enable all items.
            ResetOutputOptions();
            return false;
        }

        var validationStates = OutputOptions.ToDictionary(opt => opt.ComparisonOutput, _ => (isValid: true, validationMessage: (string)null));

        foreach (var otherExtension in otherExtensions)
        {
            foreach (var option in OutputOptions)
            {
                if (validationStates[option.ComparisonOutput].isValid)
                {
                    if (ComparisonInputValidator.ValidateUserSelection(slotExtension, otherExtension, option.ComparisonOutput, true) is InputValidationFailure failure)
                        validationStates[option.ComparisonOutput] = (false, failure.Message);
                }
            }
        }

        // Set the UI based on the validation states.
        foreach (var option in OutputOptions)
        {
            var (isValid, validationMessage) = validationStates[option.ComparisonOutput];
            option.IsEnabled = isValid;
            option.ToolTip = validationMessage ?? (isValid ? null : CannotCompareSelectedFiles);
        }

        return true;
    }

    private bool DisableInvalidOptions_Timeline()
    {
        var files = _compareSelectorViewModel.TimelineSelectorControlViewModel.GetFiles();

        var fileTypePairs = new List<(FileExtension? Left, FileExtension? Right)>();
        // Files are checked as adjacent pairs, so n files give n-1 pairs. With 0 or 1 file the
        // loop does nothing and every option stays enabled.
        for (var index = 0; index < files.Count - 1; index++)
            fileTypePairs.Add((files[index].GetExtension(), files[index + 1].GetExtension()));

        // comparisonType -> (isValid, validationMessage)
        var validationStates = OutputOptions.ToDictionary(opt => opt.ComparisonOutput, opt => (isValid: true, validationMessage: (string)null));

        foreach (var (leftExt, rightExt) in fileTypePairs)
        {
            foreach (var option in OutputOptions)
            {
                if (validationStates[option.ComparisonOutput].isValid)
                {
                    if (ComparisonInputValidator.ValidateUserSelection(leftExt, rightExt, option.ComparisonOutput, true) is InputValidationFailure failure)
                        validationStates[option.ComparisonOutput] = (false, failure.Message);
                }
            }
        }

        // Set the UI based on the validation states.
        foreach (var option in OutputOptions)
        {
            var (isValid, validationMessage) = validationStates[option.ComparisonOutput];
            option.IsEnabled = isValid;
            option.ToolTip = validationMessage ?? (isValid ? null : CannotCompareSelectedFiles);
        }

        // At least two files are needed for any pair to have been validated.
        return files.Count >= 2;
    }

    /// <summary>
    /// Re-evaluates the session state after validation runs and realigns the on-screen selection.
    /// </summary>
    private void RevalidateAndAlignSelection()
    {
        // Re-enable everything before validating, because the OneToMany path returns early without
        // touching options when no comparison files are chosen, and only this reset keeps options
        // disabled by an earlier layout from staying disabled.
        ResetOutputOptions();
        var hasValidationOptions = DisableInvalidOptions();

        var preferredOption = FindOption(IntendedOutput);
        // The user's intended output wins while it is enabled. Otherwise the caret moves to a
        // fallback, but _sessionComparisonOutputType is left alone, so the original pick comes
        // back once the files allow it again.
        var selectedOption = preferredOption is { IsEnabled: true } ? preferredOption : FindPreferredEnabledOutput();

        // When nothing is enabled the previous selection stays as it is, and no change message is
        // sent.
        if (selectedOption is not null)
            SetSelectedOption(selectedOption);

        UpdateFallbackHint(preferredOption, hasValidationOptions, selectedOption is not null);
    }

    /// <summary>
    /// First enabled choice in preference order: Editable, then Redline, then any other enabled option.
    /// </summary>
    private OutputOption FindPreferredEnabledOutput() =>
        FindOption(ComparisonOutput.TrackChangesWord) is { IsEnabled: true } editable ? editable
        : FindOption(ComparisonOutput.RedlineDocx) is { IsEnabled: true } redline ? redline
        : OutputOptions.FirstOrDefault(o => o.IsEnabled);

    /// <summary>
    /// Publishes <see cref="FallbackHint"/> whenever the visible selection stands in for the user's
    /// intended comparison type. The hint clears as soon as the selection matches again.
    /// </summary>
    private void UpdateFallbackHint(OutputOption preferredOption, bool hasValidationOptions, bool hasSelection)
    {
        // A hint appears only when the files are fully chosen, something is selected, and the
        // intended option is shown but was disabled with a reason. An intended output missing from
        // the list gives no hint.
        var showsFallback = hasValidationOptions
                            && hasSelection
                            && preferredOption is not null
                            && preferredOption != OutputSelected
                            && !string.IsNullOrWhiteSpace(preferredOption.ToolTip);

        FallbackHint = showsFallback
            ? string.Format(CultureInfo.CurrentCulture, Culture.CompareSelector.OutputFallback_Hint_Format,
                preferredOption.ToolTip.TrimEnd('.', ' '), OutputSelected.DisplayValue)
            : null;
    }

    /// <summary>
    /// Handles property changes from the parent CompareSelectorViewModel.
    /// Triggers revalidation of output options when Layout or SelectorMode changes.
    /// </summary>
    private void CompareSelectorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Document changes come through the messenger instead. Only layout and mode changes from
        // the parent trigger a revalidation here.
        if (e.PropertyName is not (nameof(CompareSelectorViewModel.Layout)
            or nameof(CompareSelectorViewModel.SelectorMode)))
            return;

        RevalidateAndAlignSelection();
    }

    private void Revalidate() => RevalidateAndAlignSelection();

    /// <summary>
    /// Applies a settings change to the selector: rebuilds the offered options and realigns the selection.
    /// </summary>
    public void OnSettingsChanged()
    {
        UpdateOutputOptions(CreateOutputOptions().ToList());

        RevalidateAndAlignSelection();
    }

    public void Dispose()
    {
        _compareSelectorViewModel.PropertyChanged -= CompareSelectorViewModel_PropertyChanged;
        // Both subscriptions made in the constructor must be removed, or the parent and messenger
        // keep this instance alive and keep calling it.
        _msgRegistrar.UnregisterAll(this);
    }

    /// <summary>
    /// Re-validates the options and realigns the selection.
    /// </summary>
    public void Refresh() => RevalidateAndAlignSelection();
}
