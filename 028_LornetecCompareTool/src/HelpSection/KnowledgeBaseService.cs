/*
 * Opens a help article with the shell's default handler and records the opening as a custom
 * tracking request. Unless a setting in FeatureConfigurationRegistry says to skip it, a yes/no
 * question is asked first. Any exception along the way, including one from starting the process,
 * is logged and not rethrown.
 */
using System.Diagnostics;
using System;
using Lornetec.CompareTool.Configuration;
using Lornetec.Culture;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;

namespace Lornetec.CompareTool.HelpSection
{
    public sealed class KnowledgeBaseService
    {
        private readonly IDialogService _dialogService;
        private static readonly ILog SLog = LogManager.GetLogger(typeof(KnowledgeBaseService));

        public KnowledgeBaseService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void HandleOpenKnowledgeBaseArticle(HelpArticleKey helpArticleKey)
        {
            try
            {
                if (!FeatureConfigurationRegistry.NotShowHelpPageOpenDialogAgainSetting.Value)
                {
                    // The callback sets the skip setting only when it receives a true value; any
                    // other value leaves the setting as it was.
                    var answer = _dialogService.AskYesNoQuestion(Messages.Help_Open_Browser_Confirm, onNotShowAgainFunction: answer =>
                    {
                        if (answer.HasValue && answer.Value)
                        {
                            FeatureConfigurationRegistry.NotShowHelpPageOpenDialogAgainSetting.Value = true;
                        }
                    });
                    if (answer == null)
                    {
                        return;
                    }
                }

                // A key with no entry falls back to the general help page entry.
                if (!HelpArticleProvider.Current.TryGetValue(helpArticleKey, out var pathOrUrl))
                {
                    pathOrUrl = HelpArticleProvider.Current[HelpArticleKey.HelpPage];
                }

                // UseShellExecute lets the operating system open a URL in the default browser, or
                // a file path with its associated application.
                Process.Start(new ProcessStartInfo { FileName = pathOrUrl, UseShellExecute = true });

                var infoToLog = LoggingDtoBuilder.BuildForHelpArticleOpen(helpArticleKey.ToString());
                TrackInsightsPubSub.Instance.TrackCustomRequest(infoToLog);
            }
            catch (Exception e)
            {
                SLog.Error("Something went wrong while trying to open help website.", e);
            }
        }
    }
}
