namespace Lornetec.CompareTool.Exporters.Composition;

/// <summary>
/// Selects the composition step for an execution context.
/// </summary>
public interface IExportCompositionStepSelector
{
    /// <summary>
    /// Returns one composition step for Viewer, Direct or Background.
    /// </summary>
    IExportCompositionStep SelectStep(ExportExecutionContext context);
}
