/*
 * Receives calls from the comparison viewer bundle and forwards each one to a public delegate
 * field that the host assigns. Every forward uses a null-conditional invoke, so a call whose
 * handler is unassigned does nothing beyond its log line. Most methods write an info log before
 * forwarding. Methods that take an object callback pass it through unchanged, so the assigned
 * handler is responsible for answering the bundle. TriggerNextStepAsync is the exception: it wraps
 * the bundle callback in a parameterless Action that the handler calls when it is done.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.FrontendBundle.ComparisonViewer
{
    /// <summary>
    /// Bridge from Comparison Viewer Bundle to C#
    /// </summary>
    public class BridgeFromComparisonViewer : AbstractBridgeFrom, IBridgeFromComparisonViewer
    {

        /// <summary>
        /// Raised with the new cursor mode each time the bundle reports a change; it stays null
        /// until the host assigns it.
        /// </summary>
        public Action<ECursorMode> OnCursorModeChanged;

        /// <summary>
        /// Receives log messages from the bundle together with their level.
        /// </summary>
        public Action<string, ELogLevel> OnLogEvent;

        public Action<string> OnOpenLink;

        public Action<ESidePanel> OnOpenedSidePanelChanged;

        /// <summary>
        /// Arguments are the file content, then the suggested file name, in the same order as
        /// SaveFile's parameters.
        /// </summary>
        public Action<string, string> OnSaveFile;

        public Action<bool> OnSyncScrollChanged;

        public Action<EViewType> OnViewTypeChanged;

        /// <summary>
        /// The final Action is the completion the handler must call once the next step is done;
        /// calling it answers the bundle callback with a null result.
        /// </summary>
        public Action<string, List<string>, List<string>, List<string>, List<string>, List<string>, bool, Action> OnTriggerNextStep;
        /// <summary>
        /// Receives the patch string exactly as the bundle sent it; the bridge does not parse it.
        /// </summary>
        public Action<string> OnPatchPersistedValues;
        /// <summary>
        /// Arguments are the request id and the data list from RequestComplete, passed on
        /// unchanged.
        /// </summary>
        public Action<string, List<object>> OnRequestCompleted;
        /// <summary>
        /// In this delegate and the ones below, the first object argument is the bundle's own
        /// callback, passed through unchanged; the handler must complete it, because these bridge
        /// methods never answer it themselves.
        /// </summary>
        public Action<object> OnRefreshComparisonAsync;
        public Action<object, string> OnNewComparisonWithProfileAsync;
        public Action<object> OnGetRedlineProfilesAsync;
        /// <summary>
        /// Argument order matches RunComparisonWithOptionsAsync: callback, original source info,
        /// modified source info, profile name, open-in-new-tab flag, swap-documents flag.
        /// </summary>
        public Action<object, string, string, string, bool, bool> OnRunComparisonWithOptionsAsync;
        public Action<object> OnGetCurrentDocumentSourcesAsync;
        public Action<object> OnCheckNewerVersionsAvailableAsync;
        public Action<object> OnGetComparisonDocumentInfoAsync;
        public Action<object> OnCancelCurrentComparisonAsync;

        /// <constructor />
        public BridgeFromComparisonViewer(Action OnEmitReady) : base(OnEmitReady)
        {

        }

        public void CursorModeChanged(ECursorMode value)
        {
            Log.Info($"CursorModeChanged called with: {value}");
            OnCursorModeChanged?.Invoke(value);
        }

        public void LogEvent(string message, ELogLevel level)
        {
            // Unlike the other forwarders, this method writes no log line of its own; the message
            // and level go straight to the handler.
            OnLogEvent?.Invoke(message, level);
        }

        public void OpenLink(string value)
        {
            Log.Info("OpenLink called with: " + value);
            OnOpenLink?.Invoke(value);
        }

        public void OpenedSidePanelChanged(ESidePanel value)
        {
            Log.Info($"OpenedSidePanelChanged called with: {value}");
            OnOpenedSidePanelChanged?.Invoke(value);
        }

        public void PatchPersistedValues(string patch)
        {
            Log.Info("PatchPersistedValues called with: " + patch);
            OnPatchPersistedValues?.Invoke(patch);
        }

        /// <inheritdoc cref="AbstractBridgeFrom.RequestComplete" />
        public override void RequestComplete(string requestId, List<object> data)
        {
            // Overrides the base class entry point so that completed requests reach the host
            // through OnRequestCompleted.
            Log.Info("RequestComplete called with: " + requestId);
            OnRequestCompleted?.Invoke(requestId, data);
        }

        /// <param name="content">Content to save</param>
        /// <param name="suggestedName">Filename suggested for user</param>
        public void SaveFile(string content, string suggestedName)
        {
            // Only the suggested name is logged; the content itself is not written to the log.
            Log.Info("SaveFile called with suggestedName: " + suggestedName);
            OnSaveFile?.Invoke(content, suggestedName);
        }

        public void SyncScrollChanged(bool value)
        {
            Log.Info($"SyncScrollChanged called with: {value}");
            OnSyncScrollChanged?.Invoke(value);
        }

        /// <summary>
        /// Invoked when the user selects a next step option and if given; zips files, places config items into text files, adds them to the zip, then passes to stream.
        /// </summary>
        /// <param name="callback">Callback function, executed when the trigger has completed.</param>
        /// <param name="categoryId">ID of next step category triggered.</param>
        /// <param name="optionIds">IDs of triggered options.</param>
        /// <param name="optionFileExtensions">Extensions of files to save for the selected options.</param>
        /// <param name="optionFileNames">Names of files to save for the selected options.</param>
        /// <param name="configItemIds">IDs of triggered configuration items.</param>
        /// <param name="configItemValues">Values of triggered configuration items.</param>
        /// <param name="zipFiles">Should the files be zipped? (Determined in the bundle depending on how many options are required, the bundle handles cases where 0, 1 and >1 files are selected presenting a zip prompt when necessary.)</param>
        public void TriggerNextStepAsync(
            object callback,
            string categoryId,
            List<string> optionIds,
            List<string> optionFileExtensions,
            List<string> optionFileNames,
            List<string> configItemIds,
            List<string> configItemValues,
            bool zipFiles
            )
        {
            Log.Info($"TriggerNextStepAsync called with: {categoryId}:{optionIds}");
            // The lambda captures the bundle callback, so the bundle is answered only when the
            // handler calls the Action; a handler that never calls it leaves the bundle waiting.
            OnTriggerNextStep?.Invoke(categoryId, optionIds, optionFileExtensions, optionFileNames, configItemIds, configItemValues, zipFiles, () =>
            {
                // The result passed is null; the bundle is told only that the step has finished.
                BundleUtils.ExecuteCallbackWithCorrectSerialization(callback, null);
            });
        }

        public void ViewTypeChanged(EViewType value)
        {
            Log.Info($"ViewTypeChanged called with: {value}");
            OnViewTypeChanged?.Invoke(value);
        }

        /// <inheritdoc cref="IBridgeFromComparisonViewer.RefreshComparisonAsync" />
        public void RefreshComparisonAsync(object callback)
        {
            Log.Info("RefreshComparisonAsync called");
            OnRefreshComparisonAsync?.Invoke(callback);
        }

        /// <inheritdoc cref="IBridgeFromComparisonViewer.NewComparisonWithProfileAsync" />
        public void NewComparisonWithProfileAsync(object callback, string profileName)
        {
            Log.Info("NewComparisonWithProfileAsync called with profile: " + profileName);
            OnNewComparisonWithProfileAsync?.Invoke(callback, profileName);
        }

        /// <inheritdoc cref="IBridgeFromComparisonViewer.GetRedlineProfilesAsync" />
        public void GetRedlineProfilesAsync(object callback)
        {
            Log.Info("GetRedlineProfilesAsync called from JS bridge");
            // These lines log whether the callback and the handler are null before the invoke, so
            // a missing handler can be seen in the logs even though the call then does nothing.
            Log.Info($"GetRedlineProfilesAsync - callback is null: {callback == null}");
            Log.Info($"GetRedlineProfilesAsync - handler is null: {OnGetRedlineProfilesAsync == null}");
            
            OnGetRedlineProfilesAsync?.Invoke(callback);
            
            // This line is written whether or not a handler ran, so it shows only that the invoke
            // line was passed.
            Log.Info("GetRedlineProfilesAsync - handler invoked (or was null)");
        }

        /// <inheritdoc cref="IBridgeFromComparisonViewer.RunComparisonWithOptionsAsync" />
        public void RunComparisonWithOptionsAsync(object callback, string originalSourceInfo, string modifiedSourceInfo, string profileName, bool openInNewTab, bool swapDocuments)
        {
            Log.Info($"RunComparisonWithOptionsAsync called with profile: {profileName}, openInNewTab: {openInNewTab}, swapDocuments: {swapDocuments}");
            OnRunComparisonWithOptionsAsync?.Invoke(callback, originalSourceInfo, modifiedSourceInfo, profileName, openInNewTab, swapDocuments);
        }

        /// <inheritdoc cref="IBridgeFromComparisonViewer.GetCurrentDocumentSourcesAsync" />
        public void GetCurrentDocumentSourcesAsync(object callback)
        {
            Log.Info("GetCurrentDocumentSourcesAsync called");
            OnGetCurrentDocumentSourcesAsync?.Invoke(callback);
        }

        /// <inheritdoc cref="IBridgeFromComparisonViewer.CheckNewerVersionsAvailableAsync" />
        public void CheckNewerVersionsAvailableAsync(object callback)
        {
            Log.Info("CheckNewerVersionsAvailableAsync called");
            OnCheckNewerVersionsAvailableAsync?.Invoke(callback);
        }

        /// <inheritdoc cref="IBridgeFromComparisonViewer.GetComparisonDocumentInfoAsync" />
        public void GetComparisonDocumentInfoAsync(object callback)
        {
            // Any exception thrown by the handler is caught here, so the bundle still gets an
            // answer instead of a callback that never completes.
            try
            {
                Log.Info("GetComparisonDocumentInfoAsync called from JS bridge");
                Log.Info($"GetComparisonDocumentInfoAsync - callback is null: {callback == null}");
                Log.Info($"GetComparisonDocumentInfoAsync - handler is null: {OnGetComparisonDocumentInfoAsync == null}");
                
                OnGetComparisonDocumentInfoAsync?.Invoke(callback);
                
                Log.Info("GetComparisonDocumentInfoAsync - handler invoked (or was null)");
            }
            catch (Exception ex)
            {
                // The exception message and the exception itself go to the error log before the
                // fallback answer is sent.
                Log.Error("GetComparisonDocumentInfoAsync EXCEPTION: " + ex.Message, ex);
                // Ensure callback gets called with a null result
                try {
                    // The fallback answer is a list holding one null element, which differs from
                    // the plain null sent by TriggerNextStepAsync.
                    BundleUtils.ExecuteCallbackWithCorrectSerialization(callback, new List<object> { null });
                } catch (Exception cbEx) {
                    // A failure while answering the bundle is only logged, so no exception leaves
                    // this method.
                    Log.Error("GetComparisonDocumentInfoAsync failed to call callback: " + cbEx.Message, cbEx);
                }
            }
        }

        /// <inheritdoc cref="IBridgeFromComparisonViewer.CancelCurrentComparisonAsync" />
        public void CancelCurrentComparisonAsync(object callback)
        {
            Log.Info("CancelCurrentComparisonAsync called");
            OnCancelCurrentComparisonAsync?.Invoke(callback);
        }
    }
}
