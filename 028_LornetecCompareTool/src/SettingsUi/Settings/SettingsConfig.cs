/*
 * Settings data object holding one optional locale string, which may be null.
 */
namespace Lornetec.CompareTool.SettingsUi.Settings;

public class SettingsConfig
{
    public string? Locale { get; set; }
}
