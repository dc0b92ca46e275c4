using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    /// <summary>
    /// Special result for Redline Docx Departures Table <see cref="RedlineDeparturesTableResponse"/>.
    /// </summary>
    public readonly record struct RedlineDocxDeparturesTableResult(
            PreprocessedComparisonContext Ctx,
            RedlineDeparturesTableResponse DeparturesTableResponse) : IComparisonResult;
}
