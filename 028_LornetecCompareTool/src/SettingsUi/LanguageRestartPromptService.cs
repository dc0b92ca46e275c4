/*
 * Offers to restart the application when a language preference is saved for the next startup. The
 * constructor subscribes to CultureManager's static event. The handler asks a yes/no question and
 * restarts only on an explicit yes. Dispose removes the subscription; until then the static event
 * keeps this instance reachable and the prompt keeps appearing.
 */
using System;
using log4net;
using Lornetec.Culture;
using Lornetec.Culture.il8n;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.SettingsUi
{
    public sealed class LanguageRestartPromptService : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LanguageRestartPromptService));

        private readonly IDialogService _dialogService;

        public LanguageRestartPromptService(IDialogService dialogService)
        {
            _dialogService = dialogService;
            // The static event holds a reference to this instance until Dispose unsubscribes it.
            CultureManager.LanguagePreferenceSavedForNextStartup += CultureManager_LanguagePreferenceSavedForNextStartup;
        }

        public void Dispose()
        {
            CultureManager.LanguagePreferenceSavedForNextStartup -= CultureManager_LanguagePreferenceSavedForNextStartup;
        }

        private void CultureManager_LanguagePreferenceSavedForNextStartup(object? sender, CultureManager.LanguagePreferenceSavedForNextStartupEventArgs e)
        {
            try
            {
                // The answer is compared with true, so a false or null answer leaves the
                // application running.
                if (_dialogService.AskYesNoQuestion(Lornetec.Culture.Messages.Language_ApplyOnNextStart_Message, null,
                        Lornetec.Culture.Messages.Language_ApplyOnNextStart_RestartNow, Lornetec.Culture.Messages.Language_ApplyOnNextStart_StayInApp) == true)
                {
                    ApplicationRestarter.Restart();
                }
            }
            catch (Exception ex)
            {
                // Errors from the dialog or the restart are logged and not rethrown into the code
                // that raised the event.
                Logger.Error("Failed to show language restart prompt or restart.", ex);
            }
        }
    }
}
