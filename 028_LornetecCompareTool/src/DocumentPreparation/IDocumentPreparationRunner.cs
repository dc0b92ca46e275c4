namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Provides asynchronous execution for document preparation workflows.
/// </summary>
public interface IDocumentPreparationRunner
{
    /// <summary>
    /// Executes a document preparation run.
    /// </summary>
    /// <param name="args">Preparation execution spec.</param>
    /// <returns>An asynchronous preparation result.</returns>
    public DocumentPreparationResultAsync Run(DocumentPreparationArgs args);
}
