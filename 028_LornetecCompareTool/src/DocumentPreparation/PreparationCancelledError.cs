namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// The preparation was cancelled.
/// </summary>
public record PreparationCancelledError() : PreparationError("Cancelled", null);
