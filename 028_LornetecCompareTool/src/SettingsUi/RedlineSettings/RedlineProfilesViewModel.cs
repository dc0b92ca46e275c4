/*
 * Drives the redline profile management screen: it keeps a name-keyed dictionary of the profiles
 * from IRedlineProfilesService, tracks the selected and default profile, and builds a new
 * RedlineSettingsViewModel for whichever profile is selected. Edits made in that settings view
 * model come back through ProfileChangedEventHandler and are saved at once. The create, rename,
 * delete, import, export and set-as-default commands call the service, open dialogs through the
 * dialog services and then reload the dictionary. After a successful save, or after any delete,
 * SettingsState is told that the profile list changed. The separate selector view model reports
 * user selections back through its ProfileSelected event.
 */
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF;
using log4net;
using Lornetec.Json;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public class RedlineProfilesViewModel : ObservableRecipient, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IDialogService dialogService;
    private readonly IRedlineProfilesService redlineProfilesService;
    private readonly IProfilesDialogService profilesDialogService;
    private readonly RedlineProfileExportImportService profilesExportImportService;
    private readonly SettingsState settingsState;
    private readonly KnowledgeBaseService knowledgeBaseService;
    private RedlineSettingsViewModel redlineSettingsViewModel;
    private RedlineProfileSettings selectedRedlineProfileSettings;
    /// <summary>
    /// Profiles keyed by name and rebuilt by UpdateProfileSettings; selection events and the import
    /// name-clash check look names up here, so it must be reloaded after any add, rename or delete.
    /// </summary>
    private Dictionary<string, RedlineProfileSettings> profilesDictionary;
    public string ProfileAddedByAdminWarning => profilesDialogService.ProfileAddedByAdminWarning;
    /// <summary>
    /// Each getter builds a new SafeCommand whose can-execute check returns true, so these commands
    /// never disable themselves.
    /// </summary>
    public ICommand CreateNewProfileCmd => new SafeCommand(_ => OnCreateNewProfile(), _ => true);
    public ICommand SetAsDefaultCmd => new SafeCommand(_ => OnSetAsDefault(), _ => true);
    public ICommand DeleteProfileCmd => new SafeCommand(_ => OnDeleteProfile(), _ => true);
    public ICommand RenameProfileCmd => new SafeCommand(_ => OnRenameProfile(), _ => true);
    public ICommand ExportProfileCmd => new SafeCommand(_ => OnExport(), _ => true);

    public ICommand ImportProfileCmd => new SafeCommand(_ => OnImport(), _ => true);
    /// <summary>
    /// Also built anew on each read; it opens the redline settings knowledge base article.
    /// </summary>
    public RelayCommand OpenRedlineHelpCmd => new(OpenRedline);

    public RedlineProfilesViewModel(
        IDialogService dialogService,
        IRedlineProfilesService redlineProfilesService,
        IProfilesDialogService profilesDialogService,
        RedlineProfileExportImportService profilesExportImportService,
        SettingsState settingsState,
        KnowledgeBaseService knowledgeBaseService
    )
    {
        this.dialogService = dialogService;
        this.redlineProfilesService = redlineProfilesService;
        this.profilesDialogService = profilesDialogService;
        this.profilesExportImportService = profilesExportImportService;
        this.settingsState = settingsState;
        this.knowledgeBaseService = knowledgeBaseService;
        // Initialize runs first, so a default profile and its settings view model exist before the
        // selector is built.
        Initialize();
        RedlineProfilesSelectorViewModel = new RedlineProfilesSelectorViewModel(
            redlineProfilesService,
            settingsState
        );
        // The handler is attached before the selector's Initialize, so a selection raised while
        // the selector initializes is already handled.
        RedlineProfilesSelectorViewModel.ProfileSelected += RedlineProfilesSelectorViewModelOnProfileSelected;
        RedlineProfilesSelectorViewModel.Initialize();
    }

    private void RedlineProfilesSelectorViewModelOnProfileSelected(object _, RedlineProfileOption option)
    {
        // Group header entries change nothing; for any other entry the name must be in
        // profilesDictionary, or the indexer throws KeyNotFoundException.
        if (!option.IsGroupHeader)
        {
            SelectedRedlineProfileSettings = profilesDictionary[option.Name];
        }
    }

    public void Initialize()
    {
        UpdateProfileSettings();
        // Loading the dictionary first also sets DefaultRedlineProfileName, which notifies
        // SettingsState when the name differs from the one held.
        SelectedRedlineProfileSettings = redlineProfilesService.GetDefaultProfile();
    }

    public RedlineSettingsViewModel RedlineSettingsViewModel
    {
        get => redlineSettingsViewModel;
        private set => redlineSettingsViewModel = value;
    }

    private RedlineProfileSettings SelectedRedlineProfileSettings
    {
        get => selectedRedlineProfileSettings;
        set
        {
            // Compared by reference: re-selecting the same instance keeps the current settings
            // view model, while a different instance with the same name builds a new one.
            if (selectedRedlineProfileSettings != value)
            {
                selectedRedlineProfileSettings = value;
                UpdateRedlineSettingsViewModel();
                OnPropertyChanged(nameof(SelectedRedlineProfileSettings));
                OnPropertyChanged(nameof(CanChangeDefaultProfile));
                OnPropertyChanged(nameof(SelectedProfileEditable));
                OnPropertyChanged(nameof(SelectedProfileLocked));
            }
        }
    }

    public bool SelectedProfileEditable => !SelectedRedlineProfileSettings.ReadOnly;

    public bool SelectedProfileLocked => !SelectedProfileEditable;

    /// <summary>
    /// Import is offered only while the service is not limited to base admin profiles.
    /// </summary>
    public bool ImportEnabled =>
        !redlineProfilesService.BaseAdminProfilesOnlyEnabled;

    /// <summary>
    /// Reads the field directly and compares names: true only when the service allows changing the
    /// default and the selected profile is not already the default, e.g. false when both are named
    /// A.
    /// </summary>
    public bool CanChangeDefaultProfile => redlineProfilesService.CanChangeDefault
        && DefaultRedlineProfileName != selectedRedlineProfileSettings.Name;

    public bool DefaultProfileLocked => !redlineProfilesService.CanChangeDefault;

    private string defaultRedlineProfileName;
    public string DefaultRedlineProfileName
    {
        get => defaultRedlineProfileName;
        set
        {
            if (value == defaultRedlineProfileName)
            {
                return;
            }

            // SettingsState is notified before the bindings, and only when the name actually
            // changes.
            defaultRedlineProfileName = value;
            settingsState.TriggerDefaultRedlineProfileChanged(defaultRedlineProfileName);
            OnPropertyChanged(nameof(DefaultRedlineProfileName));
            OnPropertyChanged(nameof(CanChangeDefaultProfile));
        }
    }

    public RedlineProfilesSelectorViewModel RedlineProfilesSelectorViewModel { get; }

    private void UpdateRedlineSettingsViewModel()
    {
        // The old settings view model is disposed and detached first, so its later edits can no
        // longer reach the save handler.
        if (RedlineSettingsViewModel != null)
        {
            RedlineSettingsViewModel.Dispose();
            RedlineSettingsViewModel.ProfileChangedEventHandler -= RedlineSettingsViewModelOnProfileChanged;
        }

        RedlineSettingsViewModel = new RedlineSettingsViewModel();
        // The save handler is attached only after the profile is loaded, so nothing raised during
        // loading can reach it and trigger a save.
        RedlineSettingsViewModel.InitializeRedlineProfile(SelectedRedlineProfileSettings);
        RedlineSettingsViewModel.ProfileChangedEventHandler += RedlineSettingsViewModelOnProfileChanged;
        OnPropertyChanged(nameof(RedlineSettingsViewModel));
    }

    private void RedlineSettingsViewModelOnProfileChanged(object _, RedlineProfileSettings __)
    {
        // The settings view model edits selectedRedlineProfileSettings in place, so saving that
        // same instance persists whatever just changed.
        var save = redlineProfilesService.SaveProfile(selectedRedlineProfileSettings);
        // false skips reloading the dictionary on every single edit; an edit does not change which
        // profiles exist.
        HandleProfileChanges(save, false);
    }

    /// <summary>
    /// On success it reloads the dictionary if asked and then notifies SettingsState; on failure it
    /// only shows the save error, so listeners hear nothing about a failed save.
    /// </summary>
    private void HandleProfileChanges(bool save, bool updateProfileSettings = true)
    {
        if (save)
        {
            if (updateProfileSettings)
            {
                UpdateProfileSettings();
            }

            settingsState.TriggerRedlineProfilesChanged();

            return;
        }

        dialogService.Error(Lornetec.Culture.Messages.RedlineProfile_Error_SaveFailed);
    }

    private void UpdateProfileSettings()
    {
        // ToDictionaryIgnoringDoubles keys the service's profiles by Name, and the default name is
        // refreshed from the service at the same time.
        profilesDictionary = redlineProfilesService.GetProfiles().ToDictionaryIgnoringDoubles(p => p.Name);
        DefaultRedlineProfileName = redlineProfilesService.DefaultProfileName;
    }

    /// <summary>
    /// Disposes both child view models and detaches from them; it relies on Initialize having
    /// created a settings view model.
    /// </summary>
    public void Dispose()
    {
        RedlineSettingsViewModel.Dispose();
        RedlineSettingsViewModel.ProfileChangedEventHandler -= RedlineSettingsViewModelOnProfileChanged;
        RedlineProfilesSelectorViewModel.ProfileSelected -= RedlineProfilesSelectorViewModelOnProfileSelected;
        RedlineProfilesSelectorViewModel.Dispose();
    }

    public void OnCreateNewProfile()
    {
        // The dialog is seeded with the selected profile's name and returns null when cancelled.
        var newProfile = profilesDialogService.CreateNewProfileDialog(SelectedRedlineProfileSettings.Name);
        if (newProfile != null)
        {
            var save = redlineProfilesService.AddProfile(newProfile);
            // HandleProfileChanges reloads the dictionary and raises the profiles-changed
            // notification before the selection below, so the selector's options must already
            // contain the new name, or First throws.
            HandleProfileChanges(save);
            if (save)
            {
                RedlineProfilesSelectorViewModel.SelectedProfile = 
                    RedlineProfilesSelectorViewModel.RedlineProfileOptions.First(option => option.Name == newProfile.Name);
            }
        }
    }

    public void OnRenameProfile()
    {
        string alreadyExistsMessage = null;
        // No preset message is passed, so the dialog opens without a name-exists warning; it
        // returns the new name, or null when cancelled.
        var renamed = profilesDialogService.RenameProfileDialog(SelectedRedlineProfileSettings, alreadyExistsMessage);

        if (renamed != null)
        {
            var save = redlineProfilesService.RenameProfile(SelectedRedlineProfileSettings.Name, renamed);
            HandleProfileChanges(save);
            // Selection moves to the option carrying the new name, which makes the renamed profile
            // current again through the selector.
            RedlineProfilesSelectorViewModel.SelectedProfile = 
                RedlineProfilesSelectorViewModel.RedlineProfileOptions.First(option => option.Name == renamed);

        }
    }

    public void OnDeleteProfile()
    {
        bool delete = profilesDialogService.DeleteProfileDialog(SelectedRedlineProfileSettings);

        if (delete)
        {
            // The selected profile is deleted by name; the dictionary is reloaded and
            // SettingsState notified even when removal failed and the error was shown.
            var removed = redlineProfilesService.DeleteProfile(SelectedRedlineProfileSettings.Name);
            if (!removed)
            {
                dialogService.Error(Lornetec.Culture.Messages.RedlineProfile_Error_RemoveFailed);
            }

            UpdateProfileSettings();
            settingsState.TriggerRedlineProfilesChanged();
        }
    }

    public void OnSetAsDefault()
    {
        // The service is updated first, then the local property, which notifies SettingsState and
        // refreshes CanChangeDefaultProfile; the reload afterwards reads the same name back, so
        // the setter then returns early.
        redlineProfilesService.DefaultProfileName = SelectedRedlineProfileSettings.Name;
        DefaultRedlineProfileName = SelectedRedlineProfileSettings.Name;

        UpdateProfileSettings();
    }

    private void OnExport()
    {
        try
        {
            // Serializes the selected profile through its latest DTO shape and hands the JSON to
            // the export service under the profile's name.
            var dto = selectedRedlineProfileSettings.ToLatestDto();
            var json = dto.ToJson();

            profilesExportImportService.SaveFile(SelectedRedlineProfileSettings.Name, json);
        }
        catch (Exception ex)
        {
            // Any failure, in conversion or in saving the file, is logged and reported with a
            // generic export error instead of leaving the command.
            Log.Error("Error occured while exporting redline profile", ex);
            dialogService.Error(string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.RedlineProfile_Error_Export_Format, "{{CONTACT_PLACEHORDER}}"));
        }
    }

    private void OpenRedline()
    {
        knowledgeBaseService.HandleOpenKnowledgeBaseArticle(HelpArticleKey.RedlineSetting);
    }

    private void OnImport()
    {
        try
        {
            // A null result or null content ends the import without any message.
            string json = profilesExportImportService.LoadFile()?.Content;

            if (json is not null)
            {
                // Any exception thrown while importing is caught by the handler below, which logs
                // it and shows the generic import error.
                var imported = redlineProfilesService.Import(json);

                // A name clash with an existing profile forces a rename, with the clashing name
                // shown in the dialog; cancelling shows a warning and nothing is added.
                if (profilesDictionary.ContainsKey(imported.Name))
                {
                    var renamed = profilesDialogService.RenameProfileDialog(imported,
                        string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.RedlineProfile_Rename_NameExists_Format, imported.Name));

                    if (renamed == null)
                    {
                        dialogService.Warn(string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.RedlineProfile_Warn_NotImported_Format, imported.Name));
                        return;
                    }

                    imported.Name = renamed;
                }

                // The profile, renamed or not, is added and the list reloaded; the success message
                // appears only if the save succeeded, and otherwise HandleProfileChanges has
                // already shown the save error.
                var save = redlineProfilesService.AddProfile(imported);
                HandleProfileChanges(save);

                if (save)
                {
                    dialogService.Info(string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.RedlineProfile_Info_Imported_Success_Format, imported.Name));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error occured while importing redline profile", ex);
            dialogService.Error(string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.RedlineProfile_Error_Import_Format, "{{CONTACT_PLACEHORDER}}"));
        }
    }
}
