/*
 * Keeps Windows startup registration in line with the configured start-on-startup option. It reads
 * the setting and passes a register flag and the executable path to
 * WindowsUtils.RegisterStartupApp. Any failure is logged and passed to the shared exception
 * channel instead of being thrown to the caller.
 */
using System;
using log4net;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Updater;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.SettingsUi
{
    public class StartOnStartupService : IStartOnStartupService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(StartOnStartupService));

        public void CheckAndUpdateStartUpWithWindows()
        {
            try
            {
                WindowsStartOnStartupOptions startOnStartup = Configuration.Settings.StartOnStartupOption.Value;
                string appFilePath = GetExecutablePath();
                // Every option except NotStart registers the executable; NotStart passes false.
                WindowsUtils.RegisterStartupApp(startOnStartup != WindowsStartOnStartupOptions.NotStart, appFilePath);
            }
            catch (Exception e)
            {
                Logger.Error("Start with Windows was not possible.", e);
                // After logging, the exception is also published at Error level so the shared
                // handler can process it.
                ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
            }
        }

        private static string GetExecutablePath()
        {
            return Lornetec.Utilities.NetStandard.Extensions.PathExtensions.ExecutablePath;
        }
    }
}
