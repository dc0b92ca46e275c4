/*
 * Observable row describing one release channel and its version. Setters go through SetProperty,
 * which raises PropertyChanged only when the new value differs from the old one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareTool.Updater;
using Lornetec.Velopack;
using SemanticVersion = Velopack.SemanticVersion;


namespace Lornetec.CompareTool.SettingsUi.ChannelSwitchSettings;

public class ReleaseChannelDictionaryItem(
    ReleaseChannel channel,
    SemanticVersion version) : ObservableRecipient
{
    public ReleaseChannel Channel { get; } = channel;
    public SemanticVersion Version { get; } = version;

    public bool IsCurrentChannel
    {
        get;
        set => SetProperty(ref field, value);
    }

    public string ActionText
    {
        get;
        set => SetProperty(ref field, value);
    } = string.Empty;

    public bool IsActionInProgress
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Recomputed on every read and never raised as changed, since its inputs Channel and Version
    /// are set once at construction.
    /// </summary>
    public string DisplayName => UpdaterHelper.UserFriendlyNameDictionary[Channel] + ": " + Version.ToNormalizedString();
}
