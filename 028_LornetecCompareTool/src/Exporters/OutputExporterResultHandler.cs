/*
 * Turns an exporter result into user feedback. Success shows a balloon notification with the
 * result message. Failure shows an error dialog with the message placed in a failure format. A
 * null result, or one with a null Success, shows nothing.
 */
#nullable enable

using System.Globalization;
using Lornetec.CompareTool.Notifications;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.Exporters
{
    /// <summary>
    /// Feedback to user in regards to an output exporters success or failure.
    /// </summary>
    public class OutputExporterResultHandler
    {
        private readonly IDialogService _dialogService;
        private readonly INotificationManager _notificationManager;

        public OutputExporterResultHandler(
            IDialogService dialogService,
            INotificationManager notificationManager)
        {
            _dialogService = dialogService;
            _notificationManager = notificationManager;
        }

        public void HandleResult(ExporterResult? result)
        {
            // The pattern both null-checks result and unwraps the nullable Success, so the lines
            // below can use result without further checks.
            if (result?.Success is not { } success)
            {
                return;
            }
            if (success)
            {
                _notificationManager.ShowBalloonMessage(result.ResultMsg, Messages.Exporter_Generic_Success, NotificationType.Info);
            }
            else
            {
                _dialogService.Error(string.Format(CultureInfo.CurrentCulture, Messages.Exporter_Generic_Failed_Format, result.ResultMsg));
            }
        }
    }
}
