/*
 * Holds the OCR decision: the input path, the previous result to rebuild, the run flag and the
 * page scope.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal record OcrIfNeededStepContext(
    FilePath FilePath,
    ValidatedFileWithMetadata PrevStepResult,
    bool ShouldOcr,
    OcrScope Scope);
