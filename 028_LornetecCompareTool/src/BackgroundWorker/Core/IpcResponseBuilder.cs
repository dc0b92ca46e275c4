using System;
using System.Globalization;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Core
{
    /// <summary>
    /// Builds IPC response messages for various scenarios
    /// </summary>
    public class IpcResponseBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IpcResponseBuilder));
        private readonly IDialogService _dialogService;

        public IpcResponseBuilder(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        /// <summary>
        /// Builds a response for when no valid message is found
        /// </summary>
        public IpcMessageResponse BuildUnknownMessageResponse()
        {
            // An unrecognised message gets an empty response rather than a failure.
            return new IpcMessageResponse.Empty();
        }


        /// <summary>
        /// Builds an error response
        /// </summary>
        public IpcMessageResponse BuildErrorResponse(string errorMessage)
        {
            Log.Error($"Building error response: {errorMessage}");
            return new IpcMessageResponse.Failed(errorMessage);
        }

        /// <summary>
        /// Builds a response for exceptions during message processing
        /// </summary>
        public IpcMessageResponse BuildExceptionResponse(Exception ex, string context = "")
        {
            // The context, when given, is named in the text, e.g. "IPC message processing failed
            // in Parse: bad mode".
            string errorMessage = string.IsNullOrEmpty(context) ?
                $"IPC message processing failed: {ex.Message}" :
                $"IPC message processing failed in {context}: {ex.Message}";

            // The exception goes to the log with its stack, but only its message goes back to the
            // client.
            Log.Error(errorMessage, ex);
            return new IpcMessageResponse.Failed(errorMessage);
        }

        /// <summary>
        /// Logs the message source
        /// </summary>
        public void LogMessageSource(string? source)
        {
            Log.Info($"IPC message source: {source}");
        }

        /// <summary>
        /// Shows error dialog to user
        /// </summary>
        public void ShowErrorDialogue()
        {
            // The placeholder is passed as a literal argument, so the dialog text receives it as
            // written.
            _dialogService.Error(string.Format(CultureInfo.CurrentCulture, Messages.Error_UnknownCliParam, "{{CONTACT_PLACEHORDER}}"));
        }

        /// <summary>
        /// Validates that the message is not null
        /// </summary>
        public bool ValidateMessage(object? message, out IpcMessageResponse? errorResponse)
        {
            errorResponse = null;

            if (message == null)
            {
                errorResponse = BuildErrorResponse("Message cannot be null");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the response unchanged
        /// </summary>
        public IpcMessageResponse WrapResponse(IpcMessageResponse response, string? metadata = null)
        {
            return response;
        }
    }
}
