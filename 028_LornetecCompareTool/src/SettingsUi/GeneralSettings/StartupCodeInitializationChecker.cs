using System;
using log4net;

namespace Lornetec.CompareTool.SettingsUi.GeneralSettings;

/// <summary>
/// Runs a view's start-up initialization (its InitializeComponent). A failure while the markup
/// loads is logged with the view's type before it is rethrown, because a XAML parse error
/// otherwise surfaces without saying which view failed.
/// </summary>
internal static class StartupCodeInitializationChecker
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(StartupCodeInitializationChecker));

    public static void RunInitialization(Action initialize)
    {
        try
        {
            initialize();
        }
        catch (Exception e)
        {
            Log.Error($"Initialization of {initialize.Target?.GetType().Name} failed", e);
            throw;
        }
    }
}
