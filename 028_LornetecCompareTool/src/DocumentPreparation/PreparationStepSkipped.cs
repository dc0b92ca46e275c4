namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// The preparation step did not apply and the document passed through unchanged.
/// </summary>
public record PreparationStepSkipped : IPreparationResult;

/// <summary>
/// Skip result for a step that had no cached resolution for this file.
/// </summary>
public record PreparationStepSkippedUncached : PreparationStepSkipped;
