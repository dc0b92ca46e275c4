/*
 * Backs the create or rename profile dialog by holding the mode, heading text, chosen base profile
 * and the name being typed, and checks that name through IDataErrorInfo. Validation runs when a
 * consumer asks the indexer about ProfileName, and as a side effect it updates IsValid, which
 * raises change notification. The title and heading are computed from the mode and the override,
 * so both are meant to be filled in before the dialog is shown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Culture;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;

public class CreateOrRenameProfileDialogViewModel : ObservableRecipient, IDataErrorInfo
{
    public enum DialogMode
    {
        Create,
        Rename
    }

    private DialogMode _mode;
    private string? _dialogHeadingOverride;
    private bool _isProfileNameModified;
    private bool _isValid;
    private string? _originalName;
    private HashSet<string> _existingNames = new();
    private string? _selectedProfile;
    private readonly string? m_Error;

    /// <summary>
    /// Raises no change notification, so DialogTitle, DialogHeading and IsCreateMode show the new
    /// mode only if it is set before the view reads them.
    /// </summary>
    public DialogMode Mode
    {
        get => _mode;
        set => _mode = value;
    }

    public string? DialogHeadingOverride
    {
        get => _dialogHeadingOverride;
        set => _dialogHeadingOverride = value;
    }

    public bool IsCreateMode => Mode == DialogMode.Create;

    public string DialogTitle => Mode == DialogMode.Create
        ? Lornetec.Culture.Settings.Profiles_CreateDialog_Title
        : Lornetec.Culture.Settings.Profiles_RenameDialog_Title;

    public string DialogHeading => DialogHeadingOverride ?? (Mode == DialogMode.Create
        ? Lornetec.Culture.Settings.Profiles_CreateDialog_Heading
        : Lornetec.Culture.Settings.Profiles_RenameDialog_Heading);

    /// <summary>
    /// Stays false until ProfileName changes through its setter; while false, Validate hides any
    /// error message but still updates IsValid.
    /// </summary>
    public bool IsProfileNameModified
    {
        get => _isProfileNameModified;
        set => _isProfileNameModified = value;
    }

    public bool IsValid
    {
        get => _isValid;
        set
        {
            _isValid = value;
            OnPropertyChanged(nameof(IsValid));
        }
    }

    /// <summary>
    /// Only a differing value raises notification and marks the name as modified; the flag then
    /// stays true even if the original text is typed back.
    /// </summary>
    public string? ProfileName
    {
        get => _originalName;
        set
        {
            if (_originalName != value)
            {
                _originalName = value;
                OnPropertyChanged(nameof(ProfileName));
                IsProfileNameModified = true;
            }
        }
    }

    public HashSet<string> ExistingNamesList
    {
        get => _existingNames;
        set
        {
            if (ReferenceEquals(_existingNames, value))
            {
                return;
            }

            _existingNames = value;

            OnPropertyChanged(nameof(ExistingNamesList));
        }
    }

    public string? SelectedProfile
    {
        get => _selectedProfile;
        set
        {
            if (_selectedProfile != value)
            {
                _selectedProfile = value;
                OnPropertyChanged(nameof(SelectedProfile));
            }
        }
    }
    public ObservableCollection<RedlineProfileOption> Profiles { get; internal set; } = default!;

    public string? this[string columnName] => Validate(columnName);

    /// <summary>
    /// Only ProfileName is checked, and any other property yields an empty string. A name passes
    /// the length check with 1 to 100 characters that are not all whitespace. The duplicate check
    /// runs after it, so a name that fails both shows the exists message. For example, an empty
    /// name gives the length message and sets IsValid to false.
    /// </summary>
    private string? Validate(string? propertyName)
    {
        var error = string.Empty;

        if (propertyName == nameof(ProfileName))
        {
            if (string.IsNullOrWhiteSpace(ProfileName) || ProfileName.Length > 100)
            {
                error = Lornetec.Culture.Settings.Profiles_Validation_NameLength;
                IsValid = false;
            }
            if (ExistingNamesList.Contains(ProfileName!))
            {
                error = string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Settings.Profiles_Validation_NameExists_Format, ProfileName);
                IsValid = false;
            }
            if (string.IsNullOrEmpty(error))
            {
                IsValid = true;
            }

            if (!IsProfileNameModified)
            {
                error = string.Empty;
            }
        }

        return error;
    }

    public string? Error => m_Error;
}
