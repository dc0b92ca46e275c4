/*
 * Holds the string keys for the export side of a finished comparison as compile-time constants,
 * with no behaviour or state. Each value is "Export." followed by the constant's name, so
 * Exporter_Print_Label becomes "Export.Exporter_Print_Label"; since names are unique, the values
 * are too. Keys are grouped by area: exporters, compare selector actions, summary page, next-steps
 * settings, output labels, email, departures table, dialogs, grid actions and legal actions.
 * Neither grouping nor order affects any value. Being const, values are fixed into callers at
 * compile time, so a changed value needs callers rebuilt.
 */
namespace Lornetec.Culture.Keys
{
    /// <summary>
    /// String keys pertaining to the compare completion export controls.
    /// </summary>
    public static class ExportKeys
    {
        /// <summary>
        /// Exporters mostly have a pair of keys: Label for menus and dialogs, RibbonLabel for the
        /// shorter ribbon caption. Email and Renvobex have no ribbon key.
        /// </summary>
        public const string Exporter_Clipboard_Label = "Export.Exporter_Clipboard_Label";
        public const string Exporter_Clipboard_RibbonLabel = "Export.Exporter_Clipboard_RibbonLabel";

        public const string Exporter_Print_Label = "Export.Exporter_Print_Label";
        public const string Exporter_Print_RibbonLabel = "Export.Exporter_Print_RibbonLabel";

        public const string Exporter_Email_Label = "Export.Exporter_Email_Label";

        public const string Exporter_QuickSave_Label = "Export.Exporter_QuickSave_Label";
        public const string Exporter_QuickSave_RibbonLabel = "Export.Exporter_QuickSave_RibbonLabel";

        /// <summary>
        /// Three Imanage exporters, File, Version and Related, each with both a Label and a
        /// RibbonLabel key.
        /// </summary>
        public const string Exporter_Imanage_File_Label = "Export.Exporter_Imanage_File_Label";
        public const string Exporter_Imanage_File_RibbonLabel = "Export.Exporter_Imanage_File_RibbonLabel";
        public const string Exporter_Imanage_Version_Label = "Export.Exporter_Imanage_Version_Label";
        public const string Exporter_Imanage_Version_RibbonLabel = "Export.Exporter_Imanage_Version_RibbonLabel";
        public const string Exporter_Imanage_Related_Label = "Export.Exporter_Imanage_Related_Label";
        public const string Exporter_Imanage_Related_RibbonLabel = "Export.Exporter_Imanage_Related_RibbonLabel";

        /// <summary>
        /// Unlike the other NetDocuments exporters, File has only a Label key and no RibbonLabel;
        /// the Attachment, AttachmentToOlder and AttachmentToNewer exporters have both.
        /// </summary>
        public const string Exporter_NetDocuments_File_Label = "Export.Exporter_NetDocuments_File_Label";
        public const string Exporter_NetDocuments_Attachment_Label = "Export.Exporter_NetDocuments_Attachment_Label";
        public const string Exporter_NetDocuments_Attachment_RibbonLabel = "Export.Exporter_NetDocuments_Attachment_RibbonLabel";
        public const string Exporter_NetDocuments_AttachmentToOlder_Label = "Export.Exporter_NetDocuments_AttachmentToOlder_Label";
        public const string Exporter_NetDocuments_AttachmentToOlder_RibbonLabel = "Export.Exporter_NetDocuments_AttachmentToOlder_RibbonLabel";
        public const string Exporter_NetDocuments_AttachmentToNewer_Label = "Export.Exporter_NetDocuments_AttachmentToNewer_Label";
        public const string Exporter_NetDocuments_AttachmentToNewer_RibbonLabel = "Export.Exporter_NetDocuments_AttachmentToNewer_RibbonLabel";

        /// <summary>
        /// Renvobex has only a Label key, while Worldox and SharePoint beside it have both a Label
        /// and a RibbonLabel.
        /// </summary>
        public const string Exporter_Renvobex_Label = "Export.Exporter_Renvobex_Label";
        public const string Exporter_Worldox_Label = "Export.Exporter_Worldox_Label";
        public const string Exporter_Worldox_RibbonLabel = "Export.Exporter_Worldox_RibbonLabel";
        public const string Exporter_SharePoint_Label = "Export.Exporter_SharePoint_Label";
        public const string Exporter_SharePoint_RibbonLabel = "Export.Exporter_SharePoint_RibbonLabel";
        
        /// <summary>
        /// Keys for the compare selector's print and export actions still use the "Export." prefix,
        /// so "Export.CompareSelector_PrintLeft_Label" never equals a "CompareSelector." value in
        /// CompareSelectorKeys. Each action has a Label and a Tooltip key.
        /// </summary>
        public const string CompareSelector_PrintLeft_Label = "Export.CompareSelector_PrintLeft_Label";
        public const string CompareSelector_PrintLeft_Tooltip = "Export.CompareSelector_PrintLeft_Tooltip";

        public const string CompareSelector_PrintRight_Label = "Export.CompareSelector_PrintRight_Label";
        public const string CompareSelector_PrintRight_Tooltip = "Export.CompareSelector_PrintRight_Tooltip";

        public const string CompareSelector_ExportAsTrackChanges_Label = "Export.CompareSelector_ExportAsTrackChanges_Label";
        public const string CompareSelector_ExportAsTrackChanges_Tooltip = "Export.CompareSelector_ExportAsTrackChanges_Tooltip";
        public const string CompareSelector_ExportSideBySide_Label = "Export.CompareSelector_ExportSideBySide_Label";
        public const string CompareSelector_ExportSideBySide_Tooltip = "Export.CompareSelector_ExportSideBySide_Tooltip";
        public const string CompareSelector_ExportSingleDoc_Label = "Export.CompareSelector_ExportSingleDoc_Label";
        public const string CompareSelector_ExportSingleDoc_Tooltip = "Export.CompareSelector_ExportSingleDoc_Tooltip";

        
        /// <summary>
        /// The error key says ExportToTrackChanges while the label and tooltip keys above say
        /// ExportAsTrackChanges, so search for both spellings when tracing this feature.
        /// </summary>
        public const string CompareSelector_ExportToTrackChanges_ErrorMessage = "Export.CompareSelector_ExportToTrackChanges_ErrorMessage";

        /// <summary>
        /// Separate keys for the export-to-PDF and save-as-PDF success balloons, so each can be
        /// translated on its own.
        /// </summary>
        public const string Export_ExportToPdf_SuccessBalloonMessage = "Export.Export_ExportToPdf_SuccessBalloonMessage";              
        public const string Export_SaveAsPdf_SuccessBalloonMessage = "Export.Export_SaveAsPdf_SuccessBalloonMessage";               
        public const string Export_UploadAndMarkRelated_NotShowDialogAgain_Message = "Export.Export_UploadAndMarkRelated_NotShowDialogAgain_Message";

        // Comparison summary (cover page)
        public const string ComparisonSummary_Summary_Title = "Export.ComparisonSummary_Summary_Title";
        public const string ComparisonSummary_OriginalFile_Label = "Export.ComparisonSummary_OriginalFile_Label";
        public const string ComparisonSummary_ModifiedFile_Label = "Export.ComparisonSummary_ModifiedFile_Label";
        public const string ComparisonSummary_DateOfComparison_Label = "Export.ComparisonSummary_DateOfComparison_Label";
        /// <summary>
        /// Counts come as Deleted and Inserted pairs for words and images; tables add a third,
        /// Modified, the only Modified key in this group.
        /// </summary>
        public const string ComparisonSummary_WordsDeleted_Label = "Export.ComparisonSummary_WordsDeleted_Label";
        public const string ComparisonSummary_WordsInserted_Label = "Export.ComparisonSummary_WordsInserted_Label";
        public const string ComparisonSummary_TablesDeleted_Label = "Export.ComparisonSummary_TablesDeleted_Label";
        public const string ComparisonSummary_TablesInserted_Label = "Export.ComparisonSummary_TablesInserted_Label";
        public const string ComparisonSummary_TablesModified_Label = "Export.ComparisonSummary_TablesModified_Label";
        public const string ComparisonSummary_ImagesDeleted_Label = "Export.ComparisonSummary_ImagesDeleted_Label";
        public const string ComparisonSummary_ImagesInserted_Label = "Export.ComparisonSummary_ImagesInserted_Label";
        public const string ComparisonSummary_MarkupScheme_Title = "Export.ComparisonSummary_MarkupScheme_Title";

        /// <summary>
        /// Four legend entries for the markup scheme titled by
        /// ComparisonSummary_MarkupScheme_Title: insertions, deletions, and moves from and to.
        /// </summary>
        public const string ComparisonSummary_Markup_Insertions = "Export.ComparisonSummary_Markup_Insertions";
        public const string ComparisonSummary_Markup_Deletions = "Export.ComparisonSummary_Markup_Deletions";
        public const string ComparisonSummary_Markup_MovesFrom = "Export.ComparisonSummary_Markup_MovesFrom";
        public const string ComparisonSummary_Markup_MovesTo = "Export.ComparisonSummary_Markup_MovesTo";

        // What's Next dialog (Departures Table config)
        public const string NextSteps_IncludeAtStart = "Export.NextSteps_IncludeAtStart";
        public const string NextSteps_DoNotInclude = "Export.NextSteps_DoNotInclude";
        public const string NextSteps_IncludeAtEnd = "Export.NextSteps_IncludeAtEnd";
        public const string NextSteps_Config_SummaryPage_Info = "Export.NextSteps_Config_SummaryPage_Info";
        public const string NextSteps_Config_CoverPage = "Export.NextSteps_Config_CoverPage";
        public const string NextSteps_Config_CoverPage_Info = "Export.NextSteps_Config_CoverPage_Info";
        /// <summary>
        /// Two reported-changes options, MatchingFilters and All.
        /// </summary>
        public const string NextSteps_Config_ReportedChanges_Option_MatchingFilters = "Export.NextSteps_Config_ReportedChanges_Option_MatchingFilters";
        public const string NextSteps_Config_ReportedChanges_Option_All = "Export.NextSteps_Config_ReportedChanges_Option_All";

        // Export output labels
        public const string OutputLabel_TrackedChanges = "Export.OutputLabel_TrackedChanges";
        public const string OutputLabel_TrackedChanges_RequiresWordDocuments = "Export.OutputLabel_TrackedChanges_RequiresWordDocuments";
        public const string OutputLabel_ChangedPagesOnly = "Export.OutputLabel_ChangedPagesOnly";
        public const string ChangedPagesOnly_NoChanges_Tooltip = "Export.ChangedPagesOnly_NoChanges_Tooltip";
        public const string ChangedPagesOnly_NotAvailable_Tooltip = "Export.ChangedPagesOnly_NotAvailable_Tooltip";
        public const string OutputLabel_ChangesReport = "Export.OutputLabel_ChangesReport";
        public const string ChangesReport_RequiresViewer_Tooltip = "Export.ChangesReport_RequiresViewer_Tooltip";
        public const string OutputLabel_ReportedChanges = "Export.OutputLabel_ReportedChanges";
        public const string OutputLabel_DeparturesTable = "Export.OutputLabel_DeparturesTable";
        public const string OutputLabel_SideBySide = "Export.OutputLabel_SideBySide";
        public const string OutputLabel_SingleDocument = "Export.OutputLabel_SingleDocument";
        /// <summary>
        /// Highlight outputs come in Original and Modified forms, matching the OriginalFile and
        /// ModifiedFile labels that follow.
        /// </summary>
        public const string OutputLabel_OriginalWithHighlights = "Export.OutputLabel_OriginalWithHighlights";
        public const string OutputLabel_ModifiedWithHighlights = "Export.OutputLabel_ModifiedWithHighlights";
        public const string OutputLabel_OriginalFile = "Export.OutputLabel_OriginalFile";
        public const string OutputLabel_ModifiedFile = "Export.OutputLabel_ModifiedFile";
        public const string OutputLabel_SummaryPage = "Export.OutputLabel_SummaryPage";

        // Upload/Email
        public const string Email_DefaultSubject = "Export.Email_DefaultSubject";
        public const string Email_Attachments_Single_Format = "Export.Email_Attachments_Single_Format";
        public const string Email_Attachments_Multiple_Format = "Export.Email_Attachments_Multiple_Format";

        // Clipboard
        public const string Exporter_Clipboard_Copy = "Export.Exporter_Clipboard_Copy";

        // Departures Table column headers
        public const string DeparturesTable_Header_DepartureId = "Export.DeparturesTable_Header_DepartureId";
        public const string DeparturesTable_Header_Reference = "Export.DeparturesTable_Header_Reference";
        public const string DeparturesTable_Header_Departure = "Export.DeparturesTable_Header_Departure";
        public const string DeparturesTable_Header_ReviewNotes = "Export.DeparturesTable_Header_ReviewNotes";
        public const string DeparturesTable_Header_CommercialImpact = "Export.DeparturesTable_Header_CommercialImpact";
        public const string DeparturesTable_Header_Page = "Export.DeparturesTable_Header_Page";

        // Message dialogs and errors
        public const string CompareWindow_Error_GeneratingChangeList = "Export.CompareWindow_Error_GeneratingChangeList";
        /// <summary>
        /// Two separate save-file checks, a missing name and a missing extension, each with its own
        /// key.
        /// </summary>
        public const string SaveFile_MustProvideFileName = "Export.SaveFile_MustProvideFileName";
        public const string SaveFile_MustHaveExtension = "Export.SaveFile_MustHaveExtension";
        public const string UnsupportedComparisonType = "Export.UnsupportedComparisonType";

        // CompareWindow grid keys
        public const string SelectAll = "Export.SelectAll";
        public const string SelectAll_Tooltip = "Export.SelectAll_Tooltip";
        public const string LeftDocumentWithHighlights = "Export.LeftDocumentWithHighlights";
        public const string LeftDocumentWithHighlights_Tooltip = "Export.LeftDocumentWithHighlights_Tooltip";
        public const string RightDocumentWithHighlights = "Export.RightDocumentWithHighlights";
        public const string RightDocumentWithHighlights_Tooltip = "Export.RightDocumentWithHighlights_Tooltip";
        public const string SideBySideDocumentsView = "Export.SideBySideDocumentsView";
        public const string SideBySideDocumentsView_Tooltip = "Export.SideBySideDocumentsView_Tooltip";
        public const string SingleDocumentView = "Export.SingleDocumentView";
        public const string SingleDocumentView_Tooltip = "Export.SingleDocumentView_Tooltip";
        public const string Cancel = "Export.Cancel";
        public const string Cancel_Tooltip = "Export.Cancel_Tooltip";

        // Legal action labels (consolidated standard+tab dropdown options)
        public const string Legal_OriginalDocument = "Export.Legal_OriginalDocument";
        public const string Legal_RevisedDocument = "Export.Legal_RevisedDocument";
        public const string Legal_TrackedChangesDocx = "Export.Legal_TrackedChangesDocx";
        public const string Legal_RedlineDocx = "Export.Legal_RedlineDocx";
        public const string Legal_RedlinePdf = "Export.Legal_RedlinePdf";

        // Export output dialog header
        public const string ExportOutputDialog_Header = "Export.ExportOutputDialog_Header";
        /// <summary>
        /// Separate key from Exporter_Renvobex_Label, so each Renvobex product can be labelled on its
        /// own.
        /// </summary>
        public const string Exporter_Quaritra_Label = "Export.Exporter_Quaritra_Label";

        // "What's next?" — first page
        public const string NextSteps_Config_FirstPage = "Export.NextSteps_Config_FirstPage";
        /// <summary>
        /// The first-page setting has a heading key and a single Include option key.
        /// </summary>
        public const string NextSteps_Config_FirstPage_Option_Include = "Export.NextSteps_Config_FirstPage_Option_Include";

        // "What's next?" — copy changes as
        public const string NextSteps_Config_CopyAs = "Export.NextSteps_Config_CopyAs";
        /// <summary>
        /// The copy-as setting offers two options, File and Text, under the NextSteps_Config_CopyAs
        /// heading key.
        /// </summary>
        public const string NextSteps_Config_CopyAs_Option_File = "Export.NextSteps_Config_CopyAs_Option_File";
        public const string NextSteps_Config_CopyAs_Option_Text = "Export.NextSteps_Config_CopyAs_Option_Text";
    }
}
