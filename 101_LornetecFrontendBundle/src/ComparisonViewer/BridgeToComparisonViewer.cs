using System;
using System.Collections.Generic;

namespace Lornetec.FrontendBundle.ComparisonViewer
{
    /// <summary>
    /// Bridge to Comparison Viewer Bundle from C#
    /// </summary>
    /// <remarks>
    /// Typically, you should not unpack/zip files within this class.
    /// Leave this work up to the bundle to provide a consistent
    /// implementation onto all platforms
    /// </remarks>
    public class BridgeToComparisonViewer : AbstractBridgeTo, IBridgeToComparisonViewer
    {

        /// <summary>
        /// The delegate runs script in the viewer; every method here turns its arguments into a
        /// call to a window.toBundle function.
        /// </summary>
        public BridgeToComparisonViewer(Action<string> executeScript) : base(executeScript)
        {

        }

        /// <summary>
        /// Inform the bundle of pages which have changed or been updated.
        /// </summary>
        /// <param name="documentContext">Which document should receive the pages?</param>
        /// <param name="changedPageIndexes">List of page indexes which has been updated.</param>
        public void SetChangedPageIndexes(
            EDocumentContext documentContext,
            List<double> changedPageIndexes)
        {
            Log.Info("Setting changed page indexes");
            // Indexes are sent as double because script numbers have no integer type.
            ExecuteJavascriptFunctionAsync("window.toBundle.setChangedPageIndexes", documentContext, changedPageIndexes);
        }

        /// <summary>
        /// Inform the bundle of redlining raw data (usually .redline.json file)
        /// </summary>
        /// <param name="dataFormat">Data format</param>
        /// <param name="link">Data or relative URL to data</param>
        public void SetData(EBridgeToComparisonViewerSetDataDataFormat dataFormat, string link)
        {
            Log.Info("Setting data");
            // The link may hold the data itself or a relative URL to it, depending on dataFormat.
            ExecuteJavascriptFunctionAsync("window.toBundle.setData", dataFormat, link);
        }

        /// <summary>
        /// Instruct the bundle to switch to a new document
        /// </summary>
        /// <param name="documentContext">Which document should be set?</param>
        /// <param name="link">Link to new document</param>
        /// <param name="isPlaceholder">Is this a placeholder?</param>
        /// <param name="reloadMountedPages">Should the entire reload?</param>
        public void SetDocument(
            EDocumentContext documentContext,
            string link,
            bool isPlaceholder,
            bool reloadMountedPages)
        {
            Log.Info("Setting document");
            // Argument order must match the viewer function's parameter order, since values are
            // passed by position.
            ExecuteJavascriptFunctionAsync("window.toBundle.setDocument", documentContext, link, isPlaceholder, reloadMountedPages);
        }

        /// <summary>
        /// Instruct the bundle to change the value of the help drawer
        /// </summary>
        /// <param name="value">Is help open?</param>
        public void SetHelpOpen(bool value)
        {
            Log.Info("Setting help open");
            ExecuteJavascriptFunctionAsync("window.toBundle.setHelpOpen", value);
        }

        /// <summary>
        /// Instruct the bundle to change the value of the operation list panel
        /// </summary>
        /// <param name="value">Is the operation list open?</param>
        public void SetOperationListOpen(bool value)
        {
            Log.Info("Setting operation list open");
            ExecuteJavascriptFunctionAsync("window.toBundle.setOperationListOpen", value);
        }

        /// <summary>
        /// Instruct the bundle to change synchonized scrolling
        /// </summary>
        /// <param name="value">Is synchronized scrolling enabled?</param>
        public void SetSyncScroll(bool value)
        {
            Log.Info("Setting sync scroll");
            ExecuteJavascriptFunctionAsync("window.toBundle.setSyncScroll", value);
        }

        /// <summary>
        /// Instruct the bundle to change the view type
        /// </summary>
        /// <param name="value">New view type</param>
        public void SetViewType(EViewType value)
        {
            Log.Info("Setting view type");
            ExecuteJavascriptFunctionAsync("window.toBundle.setViewType", value);
        }

        /// <summary>
        /// Instruct the bundle to populate the 'Next steps' sidebar drawer.
        /// </summary>
        /// <param name="value">Values to display.</param>
        public void SetNextSteps(List<INextStepCategory> value)
        {
            Log.Info("Setting next steps");
            ExecuteJavascriptFunctionAsync("window.toBundle.setNextSteps", value);
        }

        /// <summary>
        /// Instruct the bundle to toggle the debugging tools.
        /// </summary>
        public void ToggleDebugTools()
        {
            Log.Info("Toggling debug tools");
            // Called with no arguments, so each call flips the viewer's current state instead of
            // setting a known one.
            ExecuteJavascriptFunctionAsync("window.toBundle.toggleDebugTools");
        }

        /// <summary>
        /// See <see cref="Mount(IComparisonViewerConfig)"/> for naming info.
        /// </summary>
        public void Mount( IComparisonViewerConfig config)
        {
            // Delegates to the base class so the typed config can be used through the interface.
            base.Mount(config);
        }

        /// <summary>
        /// Set the scroll map ID for the given document context (document pair: original, modified)
        /// </summary>
        /// <param name="documentContextPair">The document context pair (ORIGINAL_MODIFIED or MODIFIED_ORIGINAL)</param>
        /// <param name="link">The scroll map ID or link to scroll map data</param>
        public void SetScrollMap(EDocumentContextPair documentContextPair, string link)
        {
            Log.Info($"Setting scroll map for {documentContextPair}");
            // Pairs name which document is original and which modified, so the same link under the
            // reversed pair targets the other direction.
            ExecuteJavascriptFunctionAsync("window.toBundle.setScrollMap", documentContextPair, link);
        }

    }
}
