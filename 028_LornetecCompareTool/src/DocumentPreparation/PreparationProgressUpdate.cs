using Lornetec.CompareTool.DocumentPreparation.Steps;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Information about the latest progress update with the preparation of the file.
/// </summary>
/// <param name="StepStatus">Indicates if the step is in progress or completed.</param>
/// <param name="PreparationStep">Step that is being processed.</param>
/// <param name="PreparationResult">The result of processing.</param>
/// <param name="Notice">Additional information about the processing.</param>
public record PreparationProgressUpdate
(
    PreparationStepStatus StepStatus,
    IPreparationStep PreparationStep,
    IPreparationResult? PreparationResult = null,
    PreparationNotice? Notice = null
);
