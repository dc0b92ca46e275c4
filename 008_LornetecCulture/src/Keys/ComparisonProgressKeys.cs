/*
 * Holds the string keys for the comparison progress display as compile-time constants. Each value
 * is "ComparisonProgress." plus the constant's name, so With becomes "ComparisonProgress.With".
 * The class has no state, methods or call order. Values are fixed into callers at compile time, so
 * altering one needs every caller rebuilt.
 */
namespace Lornetec.Culture.Keys
{
    public static class ComparisonProgressKeys
    {
        public const string Single_Header = "ComparisonProgress.Single_Header";
        public const string With = "ComparisonProgress.With";
        public const string ProgressCompletePrefix = "ComparisonProgress.ProgressCompletePrefix";
        public const string DataGrid_SelectHeader = "ComparisonProgress.DataGrid_SelectHeader";
        public const string DataGrid_StatusHeader = "ComparisonProgress.DataGrid_StatusHeader";
        public const string DataGrid_ComparisonHeader = "ComparisonProgress.DataGrid_ComparisonHeader";
        public const string Export = "ComparisonProgress.Export";
        public const string CombinedDt_Open = "ComparisonProgress.CombinedDt_Open";
        public const string CombinedDt_ExportWord = "ComparisonProgress.CombinedDt_ExportWord";
        public const string CombinedDt_ExportExcel = "ComparisonProgress.CombinedDt_ExportExcel";

        /// <summary>
        /// Bulk progress titles and headers are separate key pairs: titles use Finished and
        /// InProgress, while headers use InProgress and Ready.
        /// </summary>
        public const string Bulk_Title_Finished = "ComparisonProgress.Bulk_Title_Finished";
        public const string Bulk_Title_InProgress = "ComparisonProgress.Bulk_Title_InProgress";

        public const string Bulk_Header_InProgress = "ComparisonProgress.Bulk_Header_InProgress";
        public const string Bulk_Header_Ready = "ComparisonProgress.Bulk_Header_Ready";
        public const string Bulk_CloseWarning = "ComparisonProgress.Bulk_CloseWarning";

        // Bulk side-by-side save progress
        public const string BulkSave_TitleSuffix = "ComparisonProgress.BulkSave_TitleSuffix";
        public const string BulkSave_Header = "ComparisonProgress.BulkSave_Header";
        public const string BulkSave_Cancel = "ComparisonProgress.BulkSave_Cancel";

        /// <summary>
        /// Bulk side-by-side save notifications have three outcomes, including Cancelled, while the
        /// tab notifications below have only Success and Failure.
        /// </summary>
        public const string BulkSavedNotification_Success = "ComparisonProgress.BulkSavedNotification_Success";
        public const string BulkSavedNotification_Failure = "ComparisonProgress.BulkSavedNotification_Failure";
        public const string BulkSavedNotification_Cancelled = "ComparisonProgress.BulkSavedNotification_Cancelled";

        public const string TabsSavedNotification_Success = "ComparisonProgress.TabsSavedNotification_Success";
        public const string TabsSavedNotification_Failure = "ComparisonProgress.TabsSavedNotification_Failure";

        public const string ComparingEllipsis = "ComparisonProgress.ComparingEllipsis";

        /// <summary>
        /// Eight step keys, one per stage from loading documents to determining changed pages.
        /// Declaration order here sets no order at run time, since constants have no sequence.
        /// </summary>
        public const string Step_LoadingDocuments = "ComparisonProgress.Step_LoadingDocuments";
        public const string Step_ValidatingDocuments = "ComparisonProgress.Step_ValidatingDocuments";
        public const string Step_ConvertingDocuments = "ComparisonProgress.Step_ConvertingDocuments";
        public const string Step_FindingChanges = "ComparisonProgress.Step_FindingChanges";
        public const string Step_RenderingRevisionLines = "ComparisonProgress.Step_RenderingRevisionLines";
        public const string Step_GeneratingPdfOutput = "ComparisonProgress.Step_GeneratingPdfOutput";
        public const string Step_BuildingDeparturesTable = "ComparisonProgress.Step_BuildingDeparturesTable";
        public const string Step_DeterminingChangedPages = "ComparisonProgress.Step_DeterminingChangedPages";

        public const string Direct_Export_Step_Header = "ComparisonProgress.Direct_Export_Step_Header";

        /// <summary>
        /// Four background states, each with its own key: completed successfully, cancelled, failed
        /// and ready.
        /// </summary>
        public const string Background_CompletedSuccessfully = "ComparisonProgress.Background_CompletedSuccessfully";
        public const string Background_Cancelled = "ComparisonProgress.Background_Cancelled";
        public const string Background_Failed = "ComparisonProgress.Background_Failed";
        public const string Background_Ready = "ComparisonProgress.Background_Ready";

        public const string ComparisonMode_Label = "ComparisonProgress.ComparisonMode_Label";
        public const string Bulk_NoChangesFound = "ComparisonProgress.Bulk_NoChangesFound";
    }
}
