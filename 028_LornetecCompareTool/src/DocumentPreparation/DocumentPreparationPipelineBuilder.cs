/*
 * Turns a document's preparation arguments into an ordered list of preparation steps, based on
 * where the input comes from, its file extension, the MIP setting and the requested comparison
 * output. Build is an iterator, so nothing runs and the settings provider is not read until the
 * result is enumerated. Every enumeration checks each condition again. The steps come in this
 * order: load, optional reload, decryption, selection extraction, validation, metadata extraction,
 * optional OCR and format conversion. GetFileType maps the output to the format the document must
 * end in, and the final switch compares that with the input format to choose conversions.
 */
using System;
using System.Collections.Generic;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.DocumentPreparation.Steps;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation;

public class DocumentPreparationPipelineBuilder
{
    /// <summary>
    /// Read each time Build is enumerated to decide whether MIP decryption is added.
    /// </summary>
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;

    public DocumentPreparationPipelineBuilder(IDesktopSettingsProvider desktopSettingsProvider)
    {
        _desktopSettingsProvider = desktopSettingsProvider;
    }

    public IEnumerable<PreparationStep> Build(DocumentPreparationArgs args)
    {
        // Exactly one load step always comes first: DMS-backed inputs load through the DMS and any
        // other input loads locally.
        if (args.InputFile is IDmsInputFile)
        {
            yield return PreparationStep.LoadFromDms;
        }
        else
        {
            yield return PreparationStep.Load;
        }

        // Update the local file with the latest version from DMS if it has been changed.
        if (args.ComparisonId is not null)
        {
            yield return PreparationStep.ReloadFileIfNeeded;
        }

        // Decrypt first so the rest of the pipeline processes plain-text bytes.
        if (_desktopSettingsProvider.IsMipEnabled)
        {
            yield return PreparationStep.MipDecrypt;
        }

        if (args.SelectionMetadata is not null)
        {
            yield return PreparationStep.ExtractSelection;
        }

        // The extension of the original file name drives the validation, metadata, OCR and
        // conversion choices below.
        var inputFormat = args.InputFile.OriginalFileName.Extension;

        // Office files and Excel range selections get Office validation. PDFs get no step here
        // because their validation is combined with metadata extraction below. Every other input
        // gets the no-op step.
        if (args.InputFile.OriginalFileName.ToString().IsOfficeFile()
            || inputFormat.IsExcelRangeSelectionExtension())
        {
            yield return PreparationStep.OfficeValidation;
        }
        else if (!args.InputFile.OriginalFileName.Extension.IsPdf())
        {
            // no-op validation / metadata extraction
            yield return PreparationStep.NoOpValidation;
        }

        // Exactly one metadata step is always added: one for Word documents, the combined
        // validation step for PDFs, and the default step for everything else.
        if (args.InputFile.OriginalFileName.ToString().IsWordDocument())
        {
            yield return PreparationStep.DocxMetadataExtraction;
        }
        else if (inputFormat == FileExtension.Pdf)
        {
            yield return PreparationStep.PdfValidationWithMetadataExtraction;
        }
        else
        {
            yield return PreparationStep.DefaultMetadataExtraction;
        }

        // OCR is considered only for PDF input, and is skipped only when the user chose No.
        if (inputFormat == FileExtension.Pdf && args.OcrUiOption != OcrUiOption.No)
        {
            yield return PreparationStep.OcrIfNeeded;
        }

        var comparisonOutput = args.ComparisonOutput;
        // Despite the name, this only checks the chosen output; GetFileType maps
        // ComparisonOutput.ChangedPages to Docx, so a Docx input reaches the roundtrip check below.
        var isPdfInAndOut = comparisonOutput == ComparisonOutput.ChangedPages;
        // For example, Redline output with an .xlsx input gives Xlsx, while Lornetec output always
        // gives Pdf.
        var outputFormat = GetFileType(comparisonOutput, inputFormat);

        switch (inputFormat)
        {
            // A Word input that stays Word is round-tripped through PDF and back only when the
            // other file is a PDF, the output is not ChangedPages and the roundtrip is not
            // skipped. For example, Docx against Pdf with Redline output adds ConversionToPdf and
            // then ConversionToDocx.
            case FileExtension.Docx when outputFormat == FileExtension.Docx:
                if (args.OtherFileExtension == FileExtension.Pdf && !isPdfInAndOut &&
                    !args.SkipDocxPdfRoundtrip)
                {
                    yield return PreparationStep.ConversionToPdf;
                    yield return PreparationStep.ConversionToDocx;
                }
                break;

            // Tag stripping, when requested, comes before ConversionToDocx so it acts on the PDF.
            case FileExtension.Pdf when outputFormat == FileExtension.Docx:
                if (args.StripPdfStructureTags)
                {
                    yield return PreparationStep.StripPdfStructureTags;
                }
                yield return PreparationStep.ConversionToDocx;
                break;

            // A PDF input with any non-Docx output, such as Pdf for Lornetec output, needs no
            // conversion.
            case FileExtension.Pdf:
                break;

            // Other inputs convert only to Docx or Pdf, so Xlsx, Pptx or None outputs add no
            // conversion.
            default:
                if (outputFormat == FileExtension.Docx)
                {
                    yield return PreparationStep.ConversionToDocx;
                }
                else if (outputFormat == FileExtension.Pdf)
                {
                    yield return PreparationStep.ConversionToPdf;
                }
                break;
        }
    }

    /// <summary>
    /// A null inputFormat counts as neither Excel nor PowerPoint, so Redline then falls back to
    /// Docx. An unlisted output value throws.
    /// </summary>
    private static FileExtension GetFileType(ComparisonOutput outputType, FileExtension? inputFormat)
    {
        bool isExcel = inputFormat is { } e && e.IsExcelWorkbookExtension() || inputFormat is { } er && er.IsExcelRangeSelectionExtension();
        bool isPowerPoint = inputFormat is { } p && p.IsPowerPointExtension();

        return outputType switch
        {
            ComparisonOutput.Lornetec => FileExtension.Pdf,
            ComparisonOutput.Redline when isExcel => FileExtension.Xlsx,
            ComparisonOutput.Redline when isPowerPoint => FileExtension.Pptx,
            ComparisonOutput.Redline => FileExtension.Docx,

            ComparisonOutput.ChangedPages => FileExtension.Docx,

            ComparisonOutput.RedlineDocx => FileExtension.Docx,
            ComparisonOutput.TrackChangesWord => FileExtension.Docx,
            ComparisonOutput.DeparturesTable => FileExtension.Docx,
            ComparisonOutput.TextOnly => FileExtension.Docx,
            ComparisonOutput.RedlineExcel => FileExtension.Xlsx,
            ComparisonOutput.RedlinePowerpoint => FileExtension.Pptx,
            ComparisonOutput.NativeOffice => FileExtension.None,

            _ => throw new ArgumentOutOfRangeException(nameof(outputType), outputType, null)
        };
    }
}
