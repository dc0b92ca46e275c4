namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Outcome of one preparation step; the next step receives it as its input.
/// </summary>
public interface IPreparationResult;
