/*
 * Holds an export comparison's context, compare response and redline response;
 * DocxRedlineGenerationTask is a plain response, not a Task.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

public readonly record struct DocxRedlineExportComparisonResult(
   PreprocessedComparisonContext Ctx,
   DocxCompareResponse DocxCompareResponse,
   DocxRedlineResponse DocxRedlineGenerationTask) : IComparisonResult;
