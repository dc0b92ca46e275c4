using System;
using Lornetec.CompareTool.Profiles;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Holds the name of the redline profile currently being edited in the WebSettings UI.
/// Save actions load the profile via <see cref="GetActive"/>, mutate it, and save it back via
/// <see cref="IRedlineProfilesService.SaveProfile"/>.
/// </summary>
public class RedlineEditorContext
{
    private readonly IRedlineProfilesService _service;

    public string ActiveProfileName { get; set; }

    public RedlineEditorContext(IRedlineProfilesService service)
    {
        _service = service;
        // Starts on the service's default profile name so GetActive has a name to look up before
        // the UI picks another profile.
        ActiveProfileName = service.DefaultProfileName;
    }

    /// <summary>
    /// A name with no stored profile, such as a deleted or renamed one, falls back to the default
    /// profile.
    /// </summary>
    public RedlineProfileSettings GetActive() =>
        _service.GetProfile(ActiveProfileName) ?? _service.GetDefaultProfile();

    public void SaveActive(Action<RedlineProfileSettings> mutate)
    {
        // When that fallback happens, the edit and the save go to the default profile, not to
        // ActiveProfileName.
        var profile = GetActive();
        mutate(profile);
        _service.SaveProfile(profile);
    }
}
