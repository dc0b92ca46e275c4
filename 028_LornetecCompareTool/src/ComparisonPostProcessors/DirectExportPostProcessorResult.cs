/*
 * Holds the path of the file produced by a direct export.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

public record DirectExportPostProcessorResult(FilePath ResultFilePath) : IPostProcessorResult;
