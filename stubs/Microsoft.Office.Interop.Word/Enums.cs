// Stand-in for the Word primary interop assembly (Microsoft.Office.Interop.Word, not served): the enum
// members the callers use, with the Word type library's values.
namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel { wdAlertsNone = 0, wdAlertsMessageBox = -2, wdAlertsAll = -1 }

    public enum WdWindowState { wdWindowStateNormal = 0, wdWindowStateMaximize = 1, wdWindowStateMinimize = 2 }

    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }

    public enum WdDocumentType { wdTypeDocument = 0, wdTypeTemplate = 1, wdTypeFrameset = 2 }

    /// <summary>
    /// Only five of Word's save formats are declared, so others from the Word library, such as
    /// wdFormatPDF (17), can only be passed as a cast integer.
    /// </summary>
    public enum WdSaveFormat
    {
        wdFormatDocument = 0,
        wdFormatTemplate = 1,
        wdFormatRTF = 6,
        wdFormatDocumentDefault = 16,
        wdFormatOpenDocumentText = 23,
    }

    public enum WdExportFormat { wdExportFormatPDF = 17, wdExportFormatXPS = 18 }

    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0, wdExportOptimizeForOnScreen = 1 }

    public enum WdExportRange { wdExportAllDocument = 0, wdExportSelection = 1, wdExportCurrentPage = 2, wdExportFromTo = 3 }

    public enum WdExportItem { wdExportDocumentContent = 0, wdExportDocumentWithMarkup = 7 }

    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0, wdExportCreateHeadingBookmarks = 1, wdExportCreateWordBookmarks = 2 }

    public enum WdRevisionsMode { wdBalloonRevisions = 0, wdInLineRevisions = 1, wdMixedRevisions = 2 }

    public enum WdRevisionsBalloonWidthType { wdBalloonWidthPercent = 0, wdBalloonWidthPoints = 1 }

    public enum WdColorIndex
    {
        wdByAuthor = -1, wdAuto = 0, wdBlack = 1, wdBlue = 2, wdTurquoise = 3, wdBrightGreen = 4, wdPink = 5,
        wdRed = 6, wdYellow = 7, wdWhite = 8, wdDarkBlue = 9, wdTeal = 10, wdGreen = 11, wdViolet = 12,
        wdDarkRed = 13, wdDarkYellow = 14, wdGray50 = 15, wdGray25 = 16,
    }

    public enum WdRevisedLinesMark
    {
        wdRevisedLinesMarkNone = 0, wdRevisedLinesMarkLeftBorder = 1, wdRevisedLinesMarkRightBorder = 2,
        wdRevisedLinesMarkOutsideBorder = 3,
    }

    public enum WdCellColor
    {
        wdCellColorByAuthor = -1, wdCellColorNoHighlight = 0, wdCellColorPink = 1, wdCellColorLightBlue = 2,
        wdCellColorLightYellow = 3, wdCellColorLightPurple = 4, wdCellColorLightOrange = 5,
        wdCellColorLightGreen = 6, wdCellColorLightGray = 7,
    }

    public enum WdInsertedTextMark
    {
        wdInsertedTextMarkNone = 0, wdInsertedTextMarkBold = 1, wdInsertedTextMarkItalic = 2,
        wdInsertedTextMarkUnderline = 3, wdInsertedTextMarkDoubleUnderline = 4, wdInsertedTextMarkColorOnly = 5,
        wdInsertedTextMarkStrikeThrough = 6, wdInsertedTextMarkDoubleStrikeThrough = 7,
    }

    public enum WdDeletedTextMark
    {
        wdDeletedTextMarkHidden = 0, wdDeletedTextMarkStrikeThrough = 1, wdDeletedTextMarkCaret = 2,
        wdDeletedTextMarkPound = 3, wdDeletedTextMarkNone = 4, wdDeletedTextMarkBold = 5, wdDeletedTextMarkItalic = 6,
        wdDeletedTextMarkUnderline = 7, wdDeletedTextMarkDoubleUnderline = 8, wdDeletedTextMarkColorOnly = 9,
        wdDeletedTextMarkDoubleStrikeThrough = 10,
    }

    public enum WdMoveFromTextMark
    {
        wdMoveFromTextMarkHidden = 0, wdMoveFromTextMarkDoubleStrikeThrough = 1, wdMoveFromTextMarkStrikeThrough = 2,
        wdMoveFromTextMarkCaret = 3, wdMoveFromTextMarkPound = 4, wdMoveFromTextMarkNone = 5, wdMoveFromTextMarkBold = 6,
        wdMoveFromTextMarkItalic = 7, wdMoveFromTextMarkUnderline = 8, wdMoveFromTextMarkDoubleUnderline = 9,
        wdMoveFromTextMarkColorOnly = 10,
    }

    public enum WdMoveToTextMark
    {
        wdMoveToTextMarkNone = 0, wdMoveToTextMarkBold = 1, wdMoveToTextMarkItalic = 2, wdMoveToTextMarkUnderline = 3,
        wdMoveToTextMarkDoubleUnderline = 4, wdMoveToTextMarkColorOnly = 5, wdMoveToTextMarkStrikeThrough = 6,
        wdMoveToTextMarkDoubleStrikeThrough = 7,
    }
}
