using Lornetec.CompareRunner;
using Lornetec.Dms.InputFile;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// The per-input values every preparation step may read: the input file and its password, the
/// comparison it belongs to, the conversion engines and options, and where notices go.
/// </summary>
public class DocumentPreparationContext
{
    public DocumentPreparationContext(
        IInputFile inputFile,
        string password,
        ComparisonId? compareId,
        DocxToPdfConversionEngine? docxToPdfConversionEngine,
        PdfToDocxConversionEngine? pdfToDocxConversionEngine,
        OcrUiOption ocrOption,
        string? textAnnotationFontName,
        bool preserveWordCommentsInPdf,
        SelectionMetadata? selectionMetadata,
        PdfCommentDisplayHint pdfCommentDisplayHint,
        bool stripLineNumbers,
        bool isBackgroundJob,
        IPreparationNotices notices)
    {
        InputFile = inputFile;
        Password = password;
        ComparisonId = compareId;
        DocxToPdfConversionEngine = docxToPdfConversionEngine;
        PdfToDocxConversionEngine = pdfToDocxConversionEngine;
        OcrUiOption = ocrOption;
        PlainTextFontFamily = textAnnotationFontName;
        PreserveWordCommentsInPdfConversion = preserveWordCommentsInPdf;
        SelectionMetadata = selectionMetadata;
        PdfCommentDisplayHint = pdfCommentDisplayHint;
        StripPdfLineNumbers = stripLineNumbers;
        IsBackgroundJob = isBackgroundJob;
        Notices = notices;
    }

    public IInputFile InputFile { get; }

    public string Password { get; }

    public ComparisonId? ComparisonId { get; }

    public DocxToPdfConversionEngine? DocxToPdfConversionEngine { get; }

    public PdfToDocxConversionEngine? PdfToDocxConversionEngine { get; }

    public OcrUiOption OcrUiOption { get; }

    /// <summary>
    /// Font used when a plain-text file is converted (the free-text font setting).
    /// </summary>
    public string? PlainTextFontFamily { get; }

    public bool PreserveWordCommentsInPdfConversion { get; }

    public SelectionMetadata? SelectionMetadata { get; }

    public PdfCommentDisplayHint PdfCommentDisplayHint { get; }

    public bool StripPdfLineNumbers { get; }

    /// <summary>
    /// Background jobs must not show UI (sign-in, password prompts).
    /// </summary>
    public bool IsBackgroundJob { get; }

    public IPreparationNotices Notices { get; }
}
