// Stand-in for the Word primary interop assembly (Microsoft.Office.Interop.Word, not served): the COM
// interfaces and members the callers use, declared as in the Word type library (ComImport, so optional
// `ref object` arguments may be left out or named). Instances only come from COM where Word is installed.
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("00020970-0000-0000-C000-000000000046")]
    public interface _Application
    {
        Documents Documents { get; }
        Options Options { get; }
        string Version { get; }
        bool Visible { get; set; }
        WdWindowState WindowState { get; set; }
        WdAlertLevel DisplayAlerts { get; set; }
        MsoAutomationSecurity AutomationSecurity { get; set; }
        FileConverters FileConverters { get; }
        Template NormalTemplate { get; }
        Window ActiveWindow { get; }
        Document ActiveDocument { get; }
        bool IsSandboxed { get; }
        ProtectedViewWindows ProtectedViewWindows { get; }
        Selection Selection { get; }
        void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    /// <summary>
    /// Unlike the Word interop assembly, whose Application interface carries a CoClass attribute so
    /// that new Application() starts Word, this stub has no CoClass, so the interface cannot be
    /// created with new.
    /// </summary>
    [ComImport, Guid("00020970-0000-0000-C000-000000000046")]
    public interface Application : _Application
    {
    }

    [ComImport, Guid("00020975-0000-0000-C000-000000000046")]
    public interface Selection
    {
        string Text { get; set; }
    }

    [ComImport, Guid("0002096C-0000-0000-C000-000000000046")]
    public interface Documents : IEnumerable
    {
        int Count { get; }
        Document Open(ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly,
            [Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate,
            [Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate,
            [Optional] ref object Format, [Optional] ref object Encoding, [Optional] ref object Visible,
            [Optional] ref object OpenAndRepair, [Optional] ref object DocumentDirection, [Optional] ref object NoEncodingDialog,
            [Optional] ref object XMLTransform);
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    public interface _Document
    {
        Application Application { get; }
        string Name { get; }
        string Path { get; }
        string FullName { get; }
        /// <summary>
        /// Type is declared as int here, while the Word interop assembly types it as
        /// WdDocumentType, so comparing it with that enum needs a cast in this stub.
        /// </summary>
        int Type { get; }
        Windows Windows { get; }
        Window ActiveWindow { get; }
        Comments Comments { get; }
        bool TrackRevisions { get; set; }
        bool ShowRevisions { get; set; }
        bool PrintRevisions { get; set; }
        bool AutoHyphenation { get; set; }
        bool HyphenateCaps { get; set; }
        bool RemovePersonalInformation { get; set; }
        void SaveAs([Optional] ref object FileName, [Optional] ref object FileFormat, [Optional] ref object LockComments,
            [Optional] ref object Password, [Optional] ref object AddToRecentFiles, [Optional] ref object WritePassword,
            [Optional] ref object ReadOnlyRecommended, [Optional] ref object EmbedTrueTypeFonts, [Optional] ref object SaveNativePictureFormat,
            [Optional] ref object SaveFormsData, [Optional] ref object SaveAsAOCELetter, [Optional] ref object Encoding,
            [Optional] ref object InsertLineBreaks, [Optional] ref object AllowSubstitutions, [Optional] ref object LineEnding,
            [Optional] ref object AddBiDiMarks);
        void Compare(string Name, [Optional] ref object AuthorName, [Optional] ref object CompareTarget,
            [Optional] ref object DetectFormatChanges, [Optional] ref object IgnoreAllComparisonWarnings,
            [Optional] ref object AddToRecentFiles, [Optional] ref object RemovePersonalInformation,
            [Optional] ref object RemoveDateAndTime);
        void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, [Optional, DefaultParameterValue(false)] bool OpenAfterExport,
            [Optional, DefaultParameterValue(WdExportOptimizeFor.wdExportOptimizeForPrint)] WdExportOptimizeFor OptimizeFor,
            [Optional, DefaultParameterValue(WdExportRange.wdExportAllDocument)] WdExportRange Range, [Optional, DefaultParameterValue(1)] int From, [Optional, DefaultParameterValue(1)] int To,
            [Optional, DefaultParameterValue(WdExportItem.wdExportDocumentContent)] WdExportItem Item, [Optional, DefaultParameterValue(false)] bool IncludeDocProps, [Optional, DefaultParameterValue(true)] bool KeepIRM,
            [Optional, DefaultParameterValue(WdExportCreateBookmarks.wdExportCreateNoBookmarks)] WdExportCreateBookmarks CreateBookmarks,
            [Optional, DefaultParameterValue(true)] bool DocStructureTags, [Optional, DefaultParameterValue(true)] bool BitmapMissingFonts, [Optional, DefaultParameterValue(false)] bool UseISO19005_1,
            [Optional] ref object FixedFormatExtClassPtr);
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
        Range Range([Optional] ref object Start, [Optional] ref object End);
    }

    [ComImport, Guid("0002095E-0000-0000-C000-000000000046")]
    public interface Range
    {
        void InsertFile(string FileName, [Optional] ref object Range, [Optional] ref object ConfirmConversions,
            [Optional] ref object Link, [Optional] ref object Attachment);
        void InsertAfter(string Text);
        void InsertBefore(string Text);
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    public interface Document : _Document
    {
    }

    /// <summary>
    /// View declares no members, unlike Word's View object, so nothing on it can be read or set
    /// through this stub.
    /// </summary>
    [ComImport, Guid("000209A5-0000-0000-C000-000000000046")]
    public interface View
    {
    }

    [ComImport, Guid("00020962-0000-0000-C000-000000000046")]
    public interface Window
    {
        Application Application { get; }
        View View { get; }
        int Hwnd { get; }
        bool Visible { get; set; }
    }

    [ComImport, Guid("00020961-0000-0000-C000-000000000046")]
    public interface Windows : IEnumerable
    {
        int Count { get; }
        Window this[object Index] { get; }
    }

    [ComImport, Guid("F743EDD0-9B97-4B09-89CC-77BE19B51481")]
    public interface ProtectedViewWindow
    {
        Application Application { get; }
        Document Document { get; }
    }

    [ComImport, Guid("F743EDD0-9B97-4B09-89CC-77BE19B51480")]
    public interface ProtectedViewWindows : IEnumerable
    {
        int Count { get; }
    }

    /// <summary>
    /// Options declares no members, although Word's Options object carries the application
    /// settings, so only the reference itself can be obtained here.
    /// </summary>
    [ComImport, Guid("000209B7-0000-0000-C000-000000000046")]
    public interface Options
    {
    }

    [ComImport, Guid("000209A0-0000-0000-C000-000000000046")]
    public interface Template
    {
        bool Saved { get; set; }
    }

    [ComImport, Guid("0002099C-0000-0000-C000-000000000046")]
    public interface Comment
    {
        void Delete();
    }

    [ComImport, Guid("00020941-0000-0000-C000-000000000046")]
    public interface Comments : IEnumerable
    {
        int Count { get; }
        Comment this[int Index] { get; }
    }

    [ComImport, Guid("00020994-0000-0000-C000-000000000046")]
    public interface FileConverter
    {
        string Name { get; }
        int OpenFormat { get; }
    }

    [ComImport, Guid("00020996-0000-0000-C000-000000000046")]
    public interface FileConverters : IEnumerable
    {
        int Count { get; }
    }
}
