/*
 * Wraps single redline profile settings as bindable toggles that each carry an enabled flag and a
 * tooltip. The generic toggle reads a named bool property of a settings object by reflection when
 * it is built and keeps that value. On each change it writes the value back by reflection and
 * calls the supplied profileChanged callback. The enum toggle instead reads and edits one flag of
 * the profile's StyleChangeConfig in place on every access. Both raise PropertyChanged for Value
 * before calling the callback, and a disabled toggle shows a replacement tooltip.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Profiles;
using Lornetec.Culture;
using Lornetec.Docx.Common.Settings;
using Markdig;
namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

/// <summary>
/// Closes the generic toggle over RedlineProfileSettings and adds no behaviour of its own; the
/// constructor only forwards its arguments.
/// </summary>
public class MainRedlineBooleanSettingViewModel : RedlineBooleanSettingViewModel<RedlineProfileSettings>
{
    public MainRedlineBooleanSettingViewModel(
        RedlineProfileSettings redlineProfileSettings,
        string propertyName,
        string name,
        string tooltip,
        Action profileChanged,
        bool isEnabled,
        string disabledTooltip = null
    )
        : base(redlineProfileSettings, propertyName, name, tooltip, profileChanged, isEnabled, disabledTooltip)
    {
    }
}

/// <summary>
/// Closes the generic toggle over PowerPointRedlineSettings, forwarding every argument unchanged to
/// the base.
/// </summary>
public class PowerpointRedlineBooleanSettingViewModel : RedlineBooleanSettingViewModel<PowerPointRedlineSettings>
{
    public PowerpointRedlineBooleanSettingViewModel(
        PowerPointRedlineSettings redlineProfileSettings,
        string propertyName,
        string name,
        string tooltip,
        Action profileChanged,
        bool isEnabled,
        string disabledTooltip = null
    )
        : base(redlineProfileSettings, propertyName, name, tooltip, profileChanged, isEnabled, disabledTooltip)
    {
    }
}

public class RedlineBooleanSettingViewModel<T> : ObservableRecipient
{
    /// <summary>
    /// Cached copy of the bound property; the getter returns this instead of re-reading the
    /// settings object, so a later outside change to that property shows only in a newly built
    /// toggle.
    /// </summary>
    private bool value;
    private readonly T redlineProfileSettings;
    private readonly string propertyName;
    private readonly Action profileChanged;
    public string Name { get; init; }
    public bool Value
    {
        get => value;
        set
        {
            // An unchanged value returns early, so the write and the callback happen only on a
            // real flip, such as false to true.
            if (value == this.value)
            {
                return;
            }

            this.value = value;
            OnPropertyChanged(nameof(Value));
            // Writes through by property name; the ?. means a name that T lacks skips the write,
            // while the notification above and the callback below still run.
            typeof(T).GetProperty(propertyName)?.SetValue(redlineProfileSettings, this.value);
            profileChanged();
        }
    }
    public bool IsEnabled { get; init; }
    public string Tooltip { get; init; }

    public RedlineBooleanSettingViewModel(T redlineProfileSettings, string propertyName, string name, string tooltip, Action profileChanged, bool isEnabled, string disabledTooltip = null)
    {
        this.redlineProfileSettings = redlineProfileSettings;
        this.propertyName = propertyName;
        this.profileChanged = profileChanged;
        Name = name;
        // The unboxing cast requires propertyName to name a public bool property of T; a missing
        // property yields null and the cast throws at construction.
        bool v = (bool)typeof(T).GetProperty(propertyName)?.GetValue(redlineProfileSettings);
        IsEnabled = isEnabled;
        value = v;
        // ?? binds tighter than ?:, so an enabled toggle keeps tooltip, and a disabled one shows
        // disabledTooltip or, when that is null, the localized ConfiguredByAdmin text.
        Tooltip = IsEnabled ? tooltip : disabledTooltip ?? Lornetec.Culture.Settings.ConfiguredByAdmin;
    }
}

/// <summary>
/// Toggles one StyleChangeConfig flag of the profile and keeps no copy, so Value always reflects
/// the profile's current flags.
/// </summary>
public sealed class RedlineEnumSettingViewModel : ObservableRecipient
{
    private readonly RedlineProfileSettings settings;
    private readonly StyleChangeConfig flag;
    private readonly Action profileChanged;
    public string Name { get; init; }

    public bool Value
    {
        get => settings.StyleChangeConfig.HasFlag(flag);
        set
        {
            if (settings.StyleChangeConfig.HasFlag(flag) == value)
            {
                return;
            }

            // Setting ORs the flag in; clearing ANDs with its complement, leaving other flags
            // alone: with TextStyling and FontChanges set, clearing FontChanges leaves only
            // TextStyling.
            if (value)
            {
                settings.StyleChangeConfig |= flag;
            }
            else
            {
                settings.StyleChangeConfig &= ~flag;
            }

            OnPropertyChanged(nameof(Value));

            profileChanged();
        }
    }

    public bool IsEnabled { get; init; }
    public string Tooltip { get; init; }

    public RedlineEnumSettingViewModel(RedlineProfileSettings redlineProfileSettings, StyleChangeConfig flag, string name, string tooltip, Action profileChanged)
    {
        this.settings = redlineProfileSettings;
        this.flag = flag;
        this.profileChanged = profileChanged;
        Name = name;

        // Enforcement is checked for the whole StyleChangeConfig property, so every flag toggle
        // built for one profile is enabled or disabled together.
        IsEnabled = !settings.IsPropertyEnforced(nameof(RedlineProfileSettings.StyleChangeConfig));
        Tooltip = IsEnabled ? tooltip : "Configured by admin";
    }
}
