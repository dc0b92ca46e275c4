// Stand-in for the PowerPoint primary interop assembly (Microsoft.Office.Interop.PowerPoint, not served):
// the COM interfaces, members and enum values the callers use, declared as in the PowerPoint type library.
// Instances only come from COM where PowerPoint is installed.
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport, Guid("91493442-5A91-11CF-8700-00AA0060263B")]
    public interface _Application
    {
        Presentations Presentations { get; }
        ProtectedViewWindows ProtectedViewWindows { get; }
        DocumentWindow ActiveWindow { get; }
        ProtectedViewWindow ActiveProtectedViewWindow { get; }
        string Version { get; }
        int HWND { get; }
        bool IsSandboxed { get; }
        MsoTriState Visible { get; set; }
        PpWindowState WindowState { get; set; }
        PpAlertLevel DisplayAlerts { get; set; }
        void Quit();
    }

    /// <summary>
    /// Unlike the PowerPoint interop assembly, whose Application interface carries a CoClass
    /// attribute so that new Application() starts PowerPoint, this stub has no CoClass, so the
    /// interface cannot be created with new.
    /// </summary>
    [ComImport, Guid("91493442-5A91-11CF-8700-00AA0060263B")]
    public interface Application : _Application
    {
    }

    [ComImport, Guid("91493462-5A91-11CF-8700-00AA0060263B")]
    public interface Presentations : IEnumerable
    {
        int Count { get; }
        Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse,
            MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue);
    }

    [ComImport, Guid("9149349D-5A91-11CF-8700-00AA0060263B")]
    public interface _Presentation
    {
        Application Application { get; }
        string Name { get; }
        string Path { get; }
        string FullName { get; }
        MsoTriState ReadOnly { get; }
        MsoTriState Saved { get; set; }
        string Password { get; set; }
        void Merge(string Path);
        Slides Slides { get; }
        DocumentWindows Windows { get; }
        void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault,
            MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed);
        void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType,
            [Optional, DefaultParameterValue(PpFixedFormatIntent.ppFixedFormatIntentScreen)] PpFixedFormatIntent Intent,
            [Optional, DefaultParameterValue(MsoTriState.msoFalse)] MsoTriState FrameSlides,
            [Optional, DefaultParameterValue(PpPrintHandoutOrder.ppPrintHandoutVerticalFirst)] PpPrintHandoutOrder HandoutOrder,
            [Optional, DefaultParameterValue(PpPrintOutputType.ppPrintOutputSlides)] PpPrintOutputType OutputType,
            [Optional, DefaultParameterValue(MsoTriState.msoFalse)] MsoTriState PrintHiddenSlides, [Optional, DefaultParameterValue(null)] PrintRange PrintRange,
            [Optional, DefaultParameterValue(PpPrintRangeType.ppPrintAll)] PpPrintRangeType RangeType, [Optional, DefaultParameterValue("")] string SlideShowName,
            [Optional, DefaultParameterValue(false)] bool IncludeDocProperties, [Optional, DefaultParameterValue(true)] bool KeepIRMSettings, [Optional, DefaultParameterValue(true)] bool DocStructureTags,
            [Optional, DefaultParameterValue(true)] bool BitmapMissingFonts, [Optional, DefaultParameterValue(false)] bool UseISO19005_1, [Optional] object ExternalExporter);
        void Close();
    }

    [ComImport, Guid("9149349D-5A91-11CF-8700-00AA0060263B")]
    public interface Presentation : _Presentation
    {
    }

    [ComImport, Guid("91493469-5A91-11CF-8700-00AA0060263B")]
    public interface Slides : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("91493470-5A91-11CF-8700-00AA0060263B")]
    public interface _Slide
    {
        Application Application { get; }
    }

    [ComImport, Guid("91493470-5A91-11CF-8700-00AA0060263B")]
    public interface Slide : _Slide
    {
    }

    [ComImport, Guid("91493457-5A91-11CF-8700-00AA0060263B")]
    public interface DocumentWindow
    {
        Application Application { get; }
        Presentation Presentation { get; }
        int HWND { get; }
    }

    [ComImport, Guid("91493455-5A91-11CF-8700-00AA0060263B")]
    public interface DocumentWindows : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("BA72E551-4FF5-48F4-8215-5505F990966F")]
    public interface ProtectedViewWindow
    {
        Application Application { get; }
        Presentation Presentation { get; }
        int HWND { get; }
    }

    [ComImport, Guid("BA72E550-4FF5-48F4-8215-5505F990966F")]
    public interface ProtectedViewWindows : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("9149349B-5A91-11CF-8700-00AA0060263B")]
    public interface PrintRange
    {
    }

    public enum PpAlertLevel { ppAlertsNone = 1, ppAlertsAll = 2 }

    public enum PpWindowState { ppWindowNormal = 1, ppWindowMinimized = 2, ppWindowMaximized = 3 }

    /// <summary>
    /// Only ppSaveAsDefault is declared, while PowerPoint's library lists many save formats, so any
    /// other format has to be passed as a cast integer.
    /// </summary>
    public enum PpSaveAsFileType { ppSaveAsDefault = 11 }

    public enum PpFixedFormatType { ppFixedFormatTypeXPS = 1, ppFixedFormatTypePDF = 2 }

    public enum PpFixedFormatIntent { ppFixedFormatIntentScreen = 1, ppFixedFormatIntentPrint = 2 }

    public enum PpPrintHandoutOrder { ppPrintHandoutVerticalFirst = 1, ppPrintHandoutHorizontalFirst = 2 }

    /// <summary>
    /// Only the slides output type is declared, while PowerPoint also offers handout and notes-page
    /// outputs, which would need a cast integer here.
    /// </summary>
    public enum PpPrintOutputType { ppPrintOutputSlides = 1 }

    public enum PpPrintRangeType { ppPrintAll = 1, ppPrintSelection = 2, ppPrintCurrent = 3, ppPrintSlideRange = 4 }
}
