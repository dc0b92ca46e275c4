/*
 * Groups the desktop and frontend settings providers, the web frame host factory and the settings
 * state into one positional record, so they travel as a single dependency.
 */
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.WebFrameManagement;

namespace Lornetec.CompareTool.SettingsUi.Settings;

public record SettingsCoreDependencies(IDesktopSettingsProvider SettingsProvider, IFrontendSettingsProvider FrontendSettingsProvider, WebFrameHostFactory WebFrameHostFactory, SettingsState SettingsState);
