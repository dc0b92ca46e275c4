/*
 * Holds the list of redline profile options, with group headers, and the selected option for a
 * settings view. The list is rebuilt whenever settings state reports that profiles or the default
 * profile changed, or when HandleProfilesChanged is called. A rebuild tries to keep the current
 * selection. RedlineProfileOptions stays null until Initialize or one of these triggers runs.
 * Dispose detaches the settings-state handlers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareTool.Profiles;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;

public class RedlineProfilesSelectorViewModel : ObservableRecipient, IDisposable
{
    private readonly IRedlineProfilesService redlineProfilesService;
    private RedlineProfileOption selectedProfile;
    private readonly SettingsState settingsState;

    public event EventHandler<RedlineProfileOption> ProfileSelected;

    public RedlineProfilesSelectorViewModel(IRedlineProfilesService redlineProfilesService,
        SettingsState settingsState)
    {
        this.redlineProfilesService = redlineProfilesService;
        this.settingsState = settingsState;

        this.settingsState.RedlineProfilesChanged += SettingsServiceRedlineProfilesChanged;
        this.settingsState.DefaultRedlineProfileChanged += SettingsServiceDefaultRedlineProfileChanged;
    }

    public void Initialize()
    {
        LoadProfiles();
    }

    private void SettingsServiceDefaultRedlineProfileChanged(object sender, string e)
    {
        LoadProfiles();
    }

    private void SettingsServiceRedlineProfilesChanged(object sender, EventArgs e)
    {
        LoadProfiles();
    }

    internal void HandleProfilesChanged(ProfilesChangedEventArgs e)
    {
        // Renaming the held option first lets the name lookup in LoadProfiles find the renamed
        // entry, so the selection survives the rename.
        if (e.IsRename && selectedProfile != null && selectedProfile.Name == e.RenamedFrom) {
            selectedProfile.Name = e.RenamedTo;
        }

        LoadProfiles();
    }

    public RedlineProfileOption SelectedProfile
    {
        get => selectedProfile;
        set
        {
            // Null and the same instance are ignored. A different instance, even one with the same
            // name, is stored and raises both notifications.
            if (ReferenceEquals(selectedProfile, value) || value == null) {
                return;
            }

            selectedProfile = value; OnPropertyChanged(); ProfileSelected?.Invoke(this, value);
        }
    }

    private IList<RedlineProfileOption> redlineProfileOptions;

    public IList<RedlineProfileOption> RedlineProfileOptions
    {
        get => redlineProfileOptions;
        private set => redlineProfileOptions = value;
    }

    private void LoadProfiles()
    {
        RedlineProfileOptions = redlineProfilesService.GetProfiles()
            .ToRedlineProfileOptions(redlineProfilesService.DefaultProfileName)
            .WithGroupHeaders()
            .ToList();

        // The fallback order is the previous selection by name, then the service's default
        // profile, then the first entry. If the list is empty, the selection is left unchanged.
        var selectedProfileOption = RedlineProfileOptions.FirstOrDefault(r => r.Name == selectedProfile?.Name)
                                    ?? RedlineProfileOptions.FirstOrDefault(r => r.Name == redlineProfilesService.DefaultProfileName)
                                    ?? RedlineProfileOptions.FirstOrDefault();

        if (selectedProfileOption != null)
        {
            SelectedProfile = selectedProfileOption;
        }

        OnPropertyChanged(nameof(RedlineProfileOptions));
    }

    public void ResetToDefaultProfile()
    {
        // First throws if no option has the default profile's name, or if profiles were never
        // loaded.
        SelectedProfile = RedlineProfileOptions.First(r => r.Name == redlineProfilesService.DefaultProfileName);
    }

    public void Dispose()
    {
        // Unsubscribing matters because settingsState would otherwise keep this view model alive
        // and keep reloading it.
        GC.SuppressFinalize(this);
        settingsState.RedlineProfilesChanged -= SettingsServiceRedlineProfilesChanged;
        settingsState.DefaultRedlineProfileChanged -= SettingsServiceDefaultRedlineProfileChanged;
    }
}
