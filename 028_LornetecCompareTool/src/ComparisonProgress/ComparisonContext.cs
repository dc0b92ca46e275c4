/*
 * Immutable record holding the two compared inputs, launch settings and optional JSON selections.
 */
using Lornetec.CompareRunner;
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.ComparisonProgress;
public record ComparisonContext(
    IInputFile LeftInput,
    IInputFile RightInput,
    ComparisonLaunchSettings Settings,
    string? LeftSelectionJson = null,
    string? RightSelectionJson = null) : IComparisonContext
{
}
