/*
 * Input for PDF validation: the file path and an optional password.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal record PdfValidationWithMetadataExtractionContext(
    FilePath FilePath,
    string? Password);
