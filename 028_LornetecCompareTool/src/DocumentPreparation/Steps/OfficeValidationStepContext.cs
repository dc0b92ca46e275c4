/*
 * Input for office validation: the file path, an optional password and an optional conversion
 * engine.
 */
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal record OfficeValidationStepContext(
    FilePath FilePath,
    string? Password,
    DocxToPdfConversionEngine? ConversionEngine);
