/*
 * Opens the profile create, rename and delete dialogs over the redline profiles service and turns
 * the user's answers into results for the caller. Each method first checks its blocking rules,
 * such as the profile limit, admin read-only profiles or the default profile, and reports them
 * through the dialog service without opening a window. None of these methods stores, renames or
 * deletes a profile itself.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Culture;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Profiles;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;

public class ProfilesDialogService : IProfilesDialogService
{
    private readonly IDialogService _dialogService;
    private readonly IRedlineProfilesService _redlineProfilesService;

    private string ProfileDefaultName => _redlineProfilesService.DefaultProfileName;
    public string ProfileAddedByAdminWarning => Lornetec.Culture.Messages.RedlineProfile_AddedByAdmin_Warning;

    public ProfilesDialogService(IDialogService dialogService, IRedlineProfilesService redlineProfilesService)
    {
        _dialogService = dialogService;
        _redlineProfilesService = redlineProfilesService;
    }

    public RedlineProfileSettings? CreateNewProfileDialog(string selectedName)
    {
        var existingProfiles = _redlineProfilesService.GetProfiles();
        // With 20 or more stored profiles, a warning naming the limit appears and no dialog opens;
        // with 19 the dialog still opens.
        const int maxProfileLimit = 20;
        if (existingProfiles.Count() >= maxProfileLimit)
        {
            _dialogService.Warn(string.Format(Lornetec.Culture.Messages.RedlineProfile_MaxProfiles_Format, maxProfileLimit));
            return null;
        }

        var dialogService = new CreateOrRenameProfileDialog();
        WindowDialogHelper.SetWindowStartupLocation(dialogService, GetType());

        var profilesOptions = existingProfiles.ToRedlineProfileOptions(ProfileDefaultName);
        // The factory-defaults base is offered only when admin-only base profiles are not
        // enforced.
        if(!_redlineProfilesService.BaseAdminProfilesOnlyEnabled)
        {
            profilesOptions = profilesOptions.WithFactoryDefaultsOption();
        }
        // Taken names come from the option list, so any option added above is also rejected as a
        // new name; the set uses case-sensitive string comparison.
        var viewModel = new CreateOrRenameProfileDialogViewModel
        {
            SelectedProfile = selectedName,
            ExistingNamesList = new(profilesOptions.Select(p => p.Name)),
            Profiles = new(profilesOptions),
            Mode = CreateOrRenameProfileDialogViewModel.DialogMode.Create
        };
        dialogService.DataContext = viewModel;

        var yes = dialogService.ShowDialog();
        if (yes == true)
        {
            var selectedBaseProfile = viewModel.SelectedProfile;
            var profileName = viewModel.ProfileName;

            // A factory-defaults choice copies the built-in defaults; otherwise First copies the
            // stored profile with that exact name and throws if none matches.
            var fromProfile = selectedBaseProfile == RedlineProfileOption.FactoryDefaults.Name
                ? RedlineProfileSettings.Default
                : existingProfiles.First(p => p.Name == selectedBaseProfile);

            // The record copy keeps every setting of the base but clears ReadOnly, so a copy of an
            // admin-locked profile can be edited.
            var newProfileSettings = fromProfile with
            {
                Name = profileName!,
                ReadOnly = false
            };

            return newProfileSettings;
        }

        return null;
    }

    public string? RenameProfileDialog(RedlineProfileSettings selectedRedlineProfileSettings, string? headingText = null)
    {
        if (selectedRedlineProfileSettings.ReadOnly)
        {
            _dialogService.Error(ProfileAddedByAdminWarning);
            return null;
        }

        var existingProfiles = _redlineProfilesService.GetProfiles();

        var dialogService = new CreateOrRenameProfileDialog();
        WindowDialogHelper.SetWindowStartupLocation(dialogService, GetType());

        // ProfileName's setter sets IsProfileNameModified to true, so the reset to false must come
        // after it. The current name is in ExistingNamesList and would otherwise be reported as
        // taken before the user types anything.
        var viewModel = new CreateOrRenameProfileDialogViewModel
        {
            ExistingNamesList = new HashSet<string>(existingProfiles.Select(p => p.Name)),
            Mode = CreateOrRenameProfileDialogViewModel.DialogMode.Rename,
            ProfileName = selectedRedlineProfileSettings.Name,
            IsProfileNameModified = false,
            DialogHeadingOverride = headingText
        };
        dialogService.DataContext = viewModel;

        var yes = dialogService.ShowDialog();

        return yes == true ? viewModel.ProfileName : null;
    }

    public bool DeleteProfileDialog(RedlineProfileSettings selectedRedlineProfileSettings)
    {
        // The default-profile check runs first, so a read-only default profile gets the
        // default-profile message.
        if (selectedRedlineProfileSettings.Name == ProfileDefaultName)
        {
            _dialogService.Error(Lornetec.Culture.Messages.Error_DefaultProfileDeleteBlocked);
            return false;
        }

        if (selectedRedlineProfileSettings.ReadOnly)
        {
            _dialogService.Error(ProfileAddedByAdminWarning);
            return false;
        }

        var confirmDeleteString = string.Format(
            CultureInfo.CurrentCulture,
            Lornetec.Culture.Messages.Confirm_DeleteProfile_Format,
            selectedRedlineProfileSettings.Name
        );

        var result = _dialogService.AskYesNoQuestion(
            confirmDeleteString,
            GetType(),
            okButtonText: Shared.Delete,
            noButtonText: Shared.Cancel
        );
        // Only an explicit yes returns true, and nothing is deleted here.
        return result == true;
    }
}
