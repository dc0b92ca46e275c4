using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Common;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;

namespace Lornetec.Docx.Redline.Pdf;

/// <summary>
///     Generates original/revised/consolidated comparison PDFs from a redlined <see cref="DocxModel" />.
/// </summary>
public class DocxRedlinePdfGenerator
{
    private readonly IDocxToPdfConverter _docxToPdfConverter;
    private readonly ITempFileFactory _tempFileFactory;
    
    /// <summary>
    ///     Initializes a PDF generator with the given DOCX-to-PDF converter.
    /// </summary>
    /// <param name="docxToPdfConverter">The converter used to render DOCX content to PDF.</param>
    /// <param name="tempFileFactory">The factory for temporary files during PDF generation.</param>
    public DocxRedlinePdfGenerator(IDocxToPdfConverter docxToPdfConverter, ITempFileFactory tempFileFactory)
    {
        _docxToPdfConverter = docxToPdfConverter;
        _tempFileFactory = tempFileFactory;
    }

    /// <summary>
    ///     Opens the supplied redlined DOCX, converts the requested view to PDF, and writes the
    ///     result to the destination path.
    /// </summary>
    /// <param name="redlineBaseFilePath">The path of the source DOCX document that should be converted.</param>
    /// <param name="dest">The destination PDF path.</param>
    /// <param name="options">
    ///     The PDF rendering options, including the selected document view, display of comments, page count and
    ///     hidden-text handling.
    /// </param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public void GenerateRedlinePdf(FilePath redlineBaseFilePath,
                                   FilePath dest, 
                                   DocxRedlinePdfOptions options,
                                   CancellationToken? cancellationToken = default)
    {
        // The model opened here is disposed once the PDF has been written, so no edits are kept.
        using var redlineBase = DocxModel.Open(redlineBaseFilePath);
        GenerateRedlinePdf(redlineBase, dest, options, cancellationToken);
    }
    
    /// <summary>
    ///     Converts an already opened redlined DOCX model to a PDF file.
    /// </summary>
    /// <param name="redlineBase">The opened DOCX model containing tracked changes to convert.</param>
    /// <param name="dest">The destination PDF path.</param>
    /// <param name="options">
    ///     The PDF rendering options, including the selected document view, display of comments, page count and
    ///     hidden-text handling.
    /// </param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public void GenerateRedlinePdf(DocxModel redlineBase,
                                   FilePath dest,
                                   DocxRedlinePdfOptions options,
                                   CancellationToken? cancellationToken = default)
    {
        // Hidden-text handling changes the model itself before it is saved, so a model passed in
        // by the caller stays changed after this returns.
        ApplyHiddenTextOptions(redlineBase, options.HiddenTextOptions);

        // Save doc to temp file
        using var tempFile = _tempFileFactory.FromFileName(dest.Name.WithExtension(FileExtension.Docx)).AsDisposable();
        redlineBase.Save(tempFile.FilePath);

        _docxToPdfConverter.ConvertFileToPdf(tempFile.FilePath,
                                             dest,
                                             options.RedlineSettings,
                                             options.ShowComments,
                                             options.PageCount,
                                             cancellationToken);
    }

    private static void ApplyHiddenTextOptions(DocxModel redlineBase, HiddenTextOptions option)
    {
        switch (option)
        {
            case HiddenTextOptions.ShowStyled:
                HiddenTextFormatter.FormatHiddenText(redlineBase);
                break;
            
            case HiddenTextOptions.ShowUnstyled:
                HiddenTextCleaner.RemoveHiddenTextStyling(redlineBase);
                break;
            
            case HiddenTextOptions.Ignore:
                break;
            
            // Any value outside the defined options is rejected before the document is saved or
            // converted.
            default:
                throw new ArgumentOutOfRangeException(nameof(option), option, null);
        }
    }
}

/// <summary>
///     Options controlling which document state and auxiliary information appear in a PDF
///     rendering of a comparison result. Use this object to choose the PDF type, whether
///     comments are shown in the comparison output, and how hidden text should be
///     represented in the rendered document. The default options show comments
///     and render hidden text with its hidden-text formatting applied.
/// </summary>
/// <param name="RedlineSettings">Which redline version of the document should be rendered to PDF. (original, revised or consolidated)</param>
/// <param name="ShowComments">A flag to indicate whether comments should be shown in the comparison output</param>
/// <param name="HiddenTextOptions">The hidden text option.</param>
/// <param name="PageCount">The number of pages to render from the beginning of the document</param>
public record DocxRedlinePdfOptions
{
  public RedlineSettings RedlineSettings { get; init; }
  /// <summary>
  /// Comments are shown and hidden text is styled unless the caller opts out. RedlineSettings and
  /// PageCount default to their zero values; how the converter treats a page count of zero is up to
  /// it.
  /// </summary>
  public bool ShowComments { get; init; } = true;
  public HiddenTextOptions HiddenTextOptions { get; init; } = HiddenTextOptions.ShowStyled;
  public int PageCount { get; init; }
}
