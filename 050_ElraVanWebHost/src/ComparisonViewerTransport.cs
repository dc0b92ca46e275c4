namespace ElraVan.WebHost;

/// <summary>Stable command, event, and state key names for the legacy comparison viewer web app.</summary>
public class ComparisonViewerTransport
{
    /// <summary>Stable command names used by the legacy comparison viewer web app.</summary>
    public static class Commands
    {
        /// <summary>Notifies the host that a legacy web app has finished loading.</summary>
        public const string AppReady = "app.ready";

        /// <summary>Notifies the host that an exception occurred in the web app.</summary>
        public const string AppException = "app.exception";

        /// <summary>Requests that the host log an event.</summary>
        public const string LogEvent = "log.event";

        /// <summary>Requests a comparison viewer cursor mode change.</summary>
        public const string ViewerCursorModeChanged = "viewer.cursorModeChanged";

        /// <summary>Persists the comparison viewer view type.</summary>
        public const string ViewerViewTypeChanged = "viewer.viewTypeChanged";

        /// <summary>Persists comparison viewer synchronized scrolling.</summary>
        public const string ViewerSyncScrollChanged = "viewer.syncScrollChanged";

        /// <summary>Persists whether the comparison viewer side panel is opened.</summary>
        public const string ViewerOpenedSidePanelChanged = "viewer.openedSidePanelChanged";

        /// <summary>Requests the host sync comparison viewer preview state.</summary>
        public const string ViewerPatchPersistedValues = "viewer.patchPersistedValues";

        /// <summary>Opens an external link requested by the web app.</summary>
        public const string ActionOpenLink = "action.openLink";

        /// <summary>Requests that a comparison report be saved.</summary>
        public const string ActionSaveFile = "action.saveFile";
    }

    /// <summary>Stable host-to-web event names used by the legacy comparison viewer web app.</summary>
    public static class EventNames
    {
        /// <summary>Publishes basic document information for the modern comparison viewer.</summary>
        public const string DocumentSet = "document.set";

        /// <summary>Publishes patch data for the modern comparison viewer.</summary>
        public const string DataSet = "data.set";

        /// <summary>Publishes scroll mapping data for synchronized scrolling.</summary>
        public const string ScrollMapSet = "scrollMap.set";

        /// <summary>Publishes changed-page data for change navigation.</summary>
        public const string ChangedPagesSet = "changedPages.set";

        /// <summary>Publishes the host debug timing toggle state to either web app.</summary>
        public const string DebugToggle = "debug.toggle";

        /// <summary>Publishes the host debug timing enabled state to a web app.</summary>
        public const string DebugSet = "debug.set";

        /// <summary>Publishes a local request submission refresh for the comparison viewer.</summary>
        public const string RequestSubmit = "request.submit";

        /// <summary>Publishes a selected comparison change target.</summary>
        public const string ChangesSelect = "changes.select";
    }
    
    /// <summary>Stable host-resolved query operation names used by the legacy comparison viewer web app.</summary>
    public static class Queries
    {
        /// <summary>Starts a comparison refresh workflow.</summary>
        public const string ComparisonRefresh = "comparison.refresh";

        /// <summary>Starts a new-with-profile comparison workflow.</summary>
        public const string ComparisonNewWithProfile = "comparison.newWithProfile";

        /// <summary>Loads available redline profiles.</summary>
        public const string ComparisonGetRedlineProfiles = "comparison.getRedlineProfiles";

        /// <summary>Runs comparison using explicit host-resolved options.</summary>
        public const string ComparisonRunWithOptions = "comparison.runWithOptions";

        /// <summary>Prepares a side-by-side document comparison source.</summary>
        public const string ComparisonPrepareSideBySide = "comparison.prepareSideBySide";

        /// <summary>Reads current document source paths and names.</summary>
        public const string ComparisonGetCurrentDocumentSources = "comparison.getCurrentDocumentSources";
        
        /// <summary>Checks whether newer Lornetec versions are available.</summary>
        public const string ComparisonCheckNewerVersionsAvailable = "comparison.checkNewerVersionsAvailable";
        
        /// <summary>Reads document information for comparison inputs.</summary>
        public const string ComparisonGetDocumentInfo = "comparison.getDocumentInfo";
        
        /// <summary>Cancels the in-progress comparison.</summary>
        public const string ComparisonCancel = "comparison.cancel";
        
        /// <summary>Opens the next-steps settings window.</summary>
        public const string NextStepsTrigger = "nextSteps.trigger";

        /// <summary>Notifies the host that the comparison request is complete.</summary>
        public const string RequestComplete = "request.complete";
    }

    /// <summary>Stable host state names restored by the legacy comparison viewer.</summary>
    public static class StateKeys
    {
        /// <summary>Whether synchronized scrolling is enabled.</summary>
        public const string ViewerSyncScroll = "viewer.syncScroll";

        /// <summary>Whether the operation list drawer is open.</summary>
        public const string ViewerOperationListOpen = "viewer.operationListOpen";

        /// <summary>Whether the help drawer is open.</summary>
        public const string ViewerHelpOpen = "viewer.helpOpen";

        /// <summary>The selected comparison view type.</summary>
        public const string ViewerViewType = "viewer.viewType";
        
        /// <summary>Whether the next-steps settings window should display automatically after the comparison completes.</summary>
        public const string ViewerNextSteps = "viewer.nextSteps";
    }
}
