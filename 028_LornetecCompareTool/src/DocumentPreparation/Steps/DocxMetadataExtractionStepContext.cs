/*
 * Context record carrying only the file path for DOCX metadata extraction.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal record DocxMetadataExtractionStepContext(FilePath FilePath);
