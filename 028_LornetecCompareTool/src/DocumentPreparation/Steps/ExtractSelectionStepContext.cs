/*
 * Carries the source path, password and selection into the selection extraction step.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal record ExtractSelectionStepContext(
    FilePath SourcePath,
    string Password,
    SelectionMetadata SelectionMetadata);
