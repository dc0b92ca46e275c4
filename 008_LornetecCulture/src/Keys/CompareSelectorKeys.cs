/*
 * Holds the string keys for the compare selector control as compile-time constants, one public
 * const per text, with no behaviour, state or call order. Every value is the prefix
 * "CompareSelector." followed by the constant's own name, so Help maps to "CompareSelector.Help".
 * Because constant names are unique, the values cannot clash with each other, or with the
 * "ComparisonProgress." and "Export." keys in the sibling classes. Being const, each value is
 * fixed into callers when they compile, so changing a value needs every caller rebuilt. Renaming
 * only the constant leaves the string that callers use untouched.
 */
namespace Lornetec.Culture.Keys
{
    /// <summary>
    /// String keys pertaining to the compare selector common wpf control.
    /// </summary>
    public static class CompareSelectorKeys
    {
        /// <summary>
        /// Compare button captions: Ready and Comparing sit here, but the third state,
        /// CompareButton_Preparing, is declared further down, so search the whole class when adding
        /// a state. Member order has no effect on any value.
        /// </summary>
        public const string CompareButton_Ready = "CompareSelector.CompareButton_Ready";
        public const string CompareButton_Comparing = "CompareSelector.CompareButton_Comparing";

        /// <summary>
        /// Title_Normal and Title_Bulk form a family with Title_Timeline, which is declared beside
        /// the mode keys; keep the three together in mind when adding a mode title.
        /// </summary>
        public const string Title_Normal = "CompareSelector.Title_Normal";
        public const string Title_Bulk = "CompareSelector.Title_Bulk";
        public const string Help = "CompareSelector.Help";
        public const string BulkToggle = "CompareSelector.BulkToggle";
        public const string Profile = "CompareSelector.Profile";
        public const string Settings = "CompareSelector.Settings";
        public const string ComparisonType = "CompareSelector.ComparisonType";
        public const string OCR_Label = "CompareSelector.OCR_Label";
        public const string OCR_Tooltip = "CompareSelector.OCR_Tooltip";
        public const string Author = "CompareSelector.Author";
        public const string Open = "CompareSelector.Open";
        public const string CompareButton_Preparing = "CompareSelector.CompareButton_Preparing";
        public const string LeftHeader = "CompareSelector.LeftHeader";
        /// <summary>
        /// Singular and plural texts are separate keys whose values differ only by the "_Plural"
        /// suffix, for example "CompareSelector.LeftHeader" and
        /// "CompareSelector.LeftHeader_Plural"; RightHeader and Timeline_Summary follow the same
        /// pattern.
        /// </summary>
        public const string LeftHeader_Plural = "CompareSelector.LeftHeader_Plural";
        public const string RightHeader = "CompareSelector.RightHeader";
        public const string RightHeader_Plural = "CompareSelector.RightHeader_Plural";
        public const string UnknownAuthor = "CompareSelector.UnknownAuthor";
        /// <summary>
        /// Separate key from UnknownAuthor, so each can be translated on its own.
        /// </summary>
        public const string UnknownAuthor_Initials = "CompareSelector.UnknownAuthor_Initials";
        public const string ClickForHelp = "CompareSelector.ClickForHelp";
        public const string DeparturesTable = "CompareSelector.DeparturesTable";
        public const string RedlineChangedPages = "CompareSelector.RedlineChangedPages";
        public const string RedlineInLornetec = "CompareSelector.RedlineInLornetec";
        public const string RedlineInExcel = "CompareSelector.RedlineInExcel";
        public const string RedlineInPpt = "CompareSelector.RedlineInPpt";
        public const string RedlineInWord = "CompareSelector.RedlineInWord";
        public const string SideBySide = "CompareSelector.SideBySide";
        public const string TrackedChangesInWord = "CompareSelector.TrackedChangesInWord";
        public const string DropFilesHere = "CompareSelector.DropFilesHere";
        public const string EnterTextInput = "CompareSelector.EnterTextInput";
        public const string OrDragHere = "CompareSelector.OrDragHere";

        public const string CancelSignIn = "CompareSelector.CancelSignIn";
        public const string PasswordPlaceholder = "CompareSelector.PasswordPlaceholder";
        public const string PasswordProtectedWarning = "CompareSelector.PasswordProtectedWarning";
        public const string Recent = "CompareSelector.Recent";
        public const string RecentFilesTitle = "CompareSelector.RecentFilesTitle";
        public const string RecentAddLeft = "CompareSelector.RecentAddLeft";
        public const string RecentAddRight = "CompareSelector.RecentAddRight";
        public const string RecentAdd = "CompareSelector.RecentAdd";
        public const string SelectVersion = "CompareSelector.SelectVersion";
        public const string FilesFilter_ChangeVersionTitle = "CompareSelector.FilesFilter_ChangeVersionTitle";
        public const string FilesFilter_AddVersionsTitle = "CompareSelector.FilesFilter_AddVersionsTitle";
        public const string FilesFilter_SubmitReplace = "CompareSelector.FilesFilter_SubmitReplace";
        public const string FilesFilter_SubmitAddCount = "CompareSelector.FilesFilter_SubmitAddCount";
        public const string FilesFilter_ShowMinorVersions = "CompareSelector.FilesFilter_ShowMinorVersions";
        public const string VersionLabel = "CompareSelector.VersionLabel";
        public const string VersionLabelNoNumber = "CompareSelector.VersionLabelNoNumber";
        public const string AddVersionsTooltip = "CompareSelector.AddVersionsTooltip";
        public const string VersionsPrefix = "CompareSelector.VersionsPrefix";
        public const string VersionsActionChange = "CompareSelector.VersionsActionChange";
        public const string VersionsActionAdd = "CompareSelector.VersionsActionAdd";
        public const string TextInput = "CompareSelector.TextInput";
        /// <summary>
        /// The value repeats the constant's full name, so the text after the prefix ends in
        /// "_CompareSelector": "CompareSelector.PleaseSelectTwoFilesDialogMsg_CompareSelector".
        /// </summary>
        public const string PleaseSelectTwoFilesDialogMsg_CompareSelector = "CompareSelector.PleaseSelectTwoFilesDialogMsg_CompareSelector";

        // Bulk-mode error messages
        public const string Bulk_Error_SelectAtLeastOnePair = "CompareSelector.Bulk_Error_SelectAtLeastOnePair";
        public const string Bulk_Error_CompleteUnmatchedPairs = "CompareSelector.Bulk_Error_CompleteUnmatchedPairs";
        public const string Bulk_Error_IncompatiblePairs = "CompareSelector.Bulk_Error_IncompatiblePairs";
        /// <summary>
        /// The two OneClick_ keys carry the "CompareSelector." prefix like every other value here;
        /// nothing in their values ties them to the bulk-mode group above them.
        /// </summary>
        public const string OneClick_NotDefined = "CompareSelector.OneClick_NotDefined";
        public const string OneClick_InvalidWorkflow = "CompareSelector.OneClick_InvalidWorkflow";

        // Validation keys
        public const string Validation_ValueCannotBeEmpty = "CompareSelector.Validation_ValueCannotBeEmpty";

        // Smart ordering (Sort Files) errors
        public const string SmartOrdering_ErrorDuringAnalysis_Format = "CompareSelector.SmartOrdering_ErrorDuringAnalysis_Format";

        public const string SwapDocuments = "CompareSelector.SwapDocuments";

        public const string VerifyPassword = "CompareSelector.VerifyPassword";
        public const string PasswordRequired = "CompareSelector.PasswordRequired";
        public const string DropDocumentHere = "CompareSelector.DropDocumentHere";

        public const string NoRecentDocuments = "CompareSelector.NoRecentDocuments";
        public const string RecentFilesResolveFailed = "CompareSelector.RecentFilesResolveFailed";
        public const string RecentFilesDragHint = "CompareSelector.RecentFilesDragHint";

        /// <summary>
        /// The constant name itself starts with CompareSelector_, so the value carries the word
        /// twice, "CompareSelector.CompareSelector_OpenInWindow_Tooltip", and a lookup must use
        /// that full string.
        /// </summary>
        public const string CompareSelector_OpenInWindow_Tooltip = "CompareSelector.CompareSelector_OpenInWindow_Tooltip";


        public const string TextOnlyCompare = "CompareSelector.TextOnlyCompare";
        public const string SelectFilesToCompare = "CompareSelector.SelectFilesToCompare";
        // Per-cell side labels in the new Single/Pairs/OneToMany layout.
        public const string OlderLeft = "CompareSelector.OlderLeft";
        public const string NewerRight = "CompareSelector.NewerRight";

        // Mode segmented control
        public const string Title_Timeline = "CompareSelector.Title_Timeline";
        /// <summary>
        /// One key per mode, five in all: Single, Bulk, Pairs, OneToMany and Timeline. Of these,
        /// only Bulk and Timeline also have a Title_ key in this class.
        /// </summary>
        public const string Mode_Single = "CompareSelector.Mode_Single";
        public const string Mode_Bulk = "CompareSelector.Mode_Bulk";
        public const string Mode_Pairs = "CompareSelector.Mode_Pairs";
        public const string Mode_OneToMany = "CompareSelector.Mode_OneToMany";
        public const string Mode_Timeline = "CompareSelector.Mode_Timeline";

        // Timeline mode
        public const string Timeline_Header = "CompareSelector.Timeline_Header";
        public const string Timeline_Summary = "CompareSelector.Timeline_Summary";
        public const string Timeline_Summary_Plural = "CompareSelector.Timeline_Summary_Plural";
        public const string Timeline_Error_SelectAtLeastTwoFiles = "CompareSelector.Timeline_Error_SelectAtLeastTwoFiles";

        // Chronological timeline (TimelineView within Timeline mode)
        public const string TimeAgo_WithinLastMinute = "CompareSelector.TimeAgo_WithinLastMinute";
        public const string TimeAgo_WithinLastHour = "CompareSelector.TimeAgo_WithinLastHour";
        /// <summary>
        /// Of the six TimeAgo_ keys, only HoursAgoFormat and DaysAgoFormat end in Format; the other
        /// four, such as Today and Yesterday, carry no such suffix.
        /// </summary>
        public const string TimeAgo_HoursAgoFormat = "CompareSelector.TimeAgo_HoursAgoFormat";
        public const string TimeAgo_Today = "CompareSelector.TimeAgo_Today";
        public const string TimeAgo_Yesterday = "CompareSelector.TimeAgo_Yesterday";
        public const string TimeAgo_DaysAgoFormat = "CompareSelector.TimeAgo_DaysAgoFormat";
        public const string NativeInMsOffice = "CompareSelector.NativeInMsOffice";
        /// <summary>
        /// Five keys in this class end in Format: this one, the two TimeAgo keys above,
        /// SmartOrdering_ErrorDuringAnalysis_Format and MipProtectedDecryptedAs_Format.
        /// </summary>
        public const string OutputFallback_Hint_Format = "CompareSelector.OutputFallback_Hint_Format";

        // MIP/AIP sensitivity-label feedback
        public const string MipProtectedFile = "CompareSelector.MipProtectedFile";
        /// <summary>
        /// MipSignInWithDifferentAccount shares the Mip prefix with these keys but is declared in
        /// the bulk block below, giving four Mip keys in all.
        /// </summary>
        public const string MipProtectedSigningIn = "CompareSelector.MipProtectedSigningIn";
        public const string MipProtectedDecryptedAs_Format = "CompareSelector.MipProtectedDecryptedAs_Format";

        // Bulk-mode offer / feedback (CompareSelector / BulkCompareSelectorView)
        public const string Bulk_ReorderAll_Tooltip = "CompareSelector.Bulk_ReorderAll_Tooltip";
        public const string Bulk_UndoReorder_Tooltip = "CompareSelector.Bulk_UndoReorder_Tooltip";
        public const string Bulk_UndoPairing_Tooltip = "CompareSelector.Bulk_UndoPairing_Tooltip";
        public const string MipSignInWithDifferentAccount = "CompareSelector.MipSignInWithDifferentAccount";

        /// <summary>
        /// Seven keys from Bulk_SortAlreadyInOrder to Bulk_Sorted. Count wording here is split into
        /// Bulk_SortPairedOne and Bulk_SortPairedMany instead of the _Plural suffix used elsewhere,
        /// so a search for _Plural will not find them.
        /// </summary>
        public const string Bulk_SortAlreadyInOrder = "CompareSelector.Bulk_SortAlreadyInOrder";
        public const string Bulk_SortLeftUnpaired = "CompareSelector.Bulk_SortLeftUnpaired";
        public const string Bulk_SortPairedWithUnpaired = "CompareSelector.Bulk_SortPairedWithUnpaired";
        public const string Bulk_SortNothingToPair = "CompareSelector.Bulk_SortNothingToPair";
        public const string Bulk_SortPairedMany = "CompareSelector.Bulk_SortPairedMany";
        public const string Bulk_SortPairedOne = "CompareSelector.Bulk_SortPairedOne";
        public const string Bulk_Sorted = "CompareSelector.Bulk_Sorted";
    }
}
