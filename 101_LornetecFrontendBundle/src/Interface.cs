/*
 * Declares the method sets of the bridge and bundled-app interfaces. Every member returns void
 * except the IBridgeToDataUtilities converters and report generators, which return strings. Every
 * Async member takes an untyped object callback as its first parameter and returns nothing.
 * RequestComplete and SubmitRequest pass data together with a string request id.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.FrontendBundle
{
    /// <summary>
    /// ApplicationException, ApplicationReady, LogEvent and RequestComplete appear here with the
    /// same signatures as on IBridgeFromFileManager.
    /// </summary>
    public interface IBridgeFromComparisonViewer
    {
        void ApplicationException(string value);
        void ApplicationReady(bool value);
        void CancelCurrentComparisonAsync(object callback);
        void CheckNewerVersionsAvailableAsync(object callback);
        /// <summary>
        /// The enum arguments used here (ECursorMode, ELogLevel, ESidePanel, EViewType) carry
        /// StringEnumConverter, so Json.NET writes them as strings such as "grab" or
        /// "side-by-side".
        /// </summary>
        void CursorModeChanged(ECursorMode value);
        void GetComparisonDocumentInfoAsync(object callback);
        void GetCurrentDocumentSourcesAsync(object callback);
        void GetRedlineProfilesAsync(object callback);
        void LogEvent(string message, ELogLevel level);
        void NewComparisonWithProfileAsync(object callback, string profileName);
        void OpenLink(string value);
        void OpenedSidePanelChanged(ESidePanel value);
        void PatchPersistedValues(string patch);
        void RefreshComparisonAsync(object callback);
        void RequestComplete(string requestId, List<object> data);
        void RunComparisonWithOptionsAsync(object callback, string originalSourceInfo, string modifiedSourceInfo, string profileName, bool openInNewTab, bool swapDocuments);
        void SaveFile(string content, string saveFileSuggestedName);
        void SyncScrollChanged(bool value);
        /// <summary>
        /// Option ids, extensions and names, and config item ids and values, arrive as separate
        /// lists; nothing in the signature makes their lengths match.
        /// </summary>
        void TriggerNextStepAsync(object callback, string categoryId, List<string> optionIds, List<string> optionFileExtensions, List<string> optionFileNames, List<string> configItemIds, List<string> configItemValues, bool zipOutput);
        void ViewTypeChanged(EViewType value);
    }

    /// <summary>
    /// Every Async member takes the callback first and a providerId string second; any further
    /// arguments are untyped objects named only by position, arg1 to arg3.
    /// </summary>
    public interface IBridgeFromFileManager
    {
        void AddBookmarkedItemAsync(object callback, string providerId, object arg1);
        void ApplicationException(string value);
        void ApplicationReady(bool value);
        void Close();
        void CopyItemAsync(object callback, string providerId, object arg1, object arg2);
        void CreateFolderItemAsync(object callback, string providerId, object arg1, object arg2);
        void DeleteItemAsync(object callback, string providerId, object arg1);
        void GetBookmarkedItemsAsync(object callback, string providerId);
        void GetConfigAsync(object callback, string providerId);
        void GetItemDetailsAsync(object callback, string providerId, object arg1);
        void GetParentLocatorAsync(object callback, string providerId, object arg1);
        void GetRecentItemsAsync(object callback, string providerId);
        void LogEvent(string message, ELogLevel level);
        void MoveItemAsync(object callback, string providerId, object arg1, object arg2);
        void RemoveBookmarkedItemAsync(object callback, string providerId, object arg1);
        void RenameItemAsync(object callback, string providerId, object arg1, object arg2);
        void RequestComplete(string requestId, List<object> data);
        void SaveAsync(object callback, string providerId, object arg1, object arg2, object arg3);
        void SelectAsync(object callback, string providerId, object arg1);
        void SetLastFolderAsync(object callback, string providerId, object arg1);
    }

    /// <summary>
    /// Mount receives the configuration; several of the other members pass their content as a
    /// string parameter named link rather than as the data itself.
    /// </summary>
    public interface IBridgeToComparisonViewer
    {
        void Mount(IComparisonViewerConfig config);
        /// <summary>
        /// Page indexes are typed as double, not int.
        /// </summary>
        void SetChangedPageIndexes(EDocumentContext documentContext, List<double> changedPageIndexes);
        void SetData(EBridgeToComparisonViewerSetDataDataFormat dataFormat, string link);
        void SetDocument(EDocumentContext documentContext, string link, bool isPlaceholder, bool reloadMountedPages);
        void SetHelpOpen(bool value);
        void SetNextSteps(List<INextStepCategory> value);
        void SetOperationListOpen(bool value);
        void SetScrollMap(EDocumentContextPair documentContextPair, string link);
        void SetSyncScroll(bool value);
        void SetViewType(EViewType value);
        void SubmitRequest(string requestId, string value);
        void ToggleDebugTools();
        void Unmount();
    }

    /// <summary>
    /// Its converters and report generators are the only members in this file that return a value;
    /// each takes strings and returns a string.
    /// </summary>
    public interface IBridgeToDataUtilities
    {
        string ConvertDocxData(string rawJsonData);
        string ConvertLegacyData(string rawJsonData);
        string ConvertPptxData(string rawJsonData);
        string ConvertXlsxData(string rawJsonData);
        string GenerateChangesReportCsv(string idealDataJson, string title, string viewType, string operationThemeJson, string inlineMarkupSchemeJson);
        string GenerateChangesReportHtml(string idealDataJson, string title, string viewType, string operationThemeJson, string inlineMarkupSchemeJson);
        /// <summary>
        /// Unlike the CSV and HTML variants, the JSON report takes no title argument.
        /// </summary>
        string GenerateChangesReportJson(string idealDataJson, string viewType, string operationThemeJson, string inlineMarkupSchemeJson);
        void Mount();
        void Unmount();
    }

    public interface IBridgeToFileManager
    {
        void Mount(IFileManagerConfig config);
        void Unmount();
    }

    /// <summary>
    /// SetActiveTab takes an ESettingsTab, which the string converter writes as hyphenated names
    /// such as "side-by-side" or "quick-compare".
    /// </summary>
    public interface IBridgeToSettings
    {
        void Mount(ISettingsConfig config);
        void SetActiveTab(ESettingsTab tab);
        void Unmount();
    }

    /// <summary>
    /// Has one Stage method each for the comparison viewer, data utilities, file manager and
    /// settings, plus Clear; none of them takes arguments or returns a value.
    /// </summary>
    public interface IBundledAppManager
    {
        void Clear();
        void StageComparisonViewer();
        void StageDataUtilities();
        void StageFileManager();
        void StageSettings();
    }
}
