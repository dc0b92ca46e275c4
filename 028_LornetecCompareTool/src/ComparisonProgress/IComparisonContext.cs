/*
 * Gives a comparison's left and right input files and its launch settings.
 */
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.ComparisonProgress;

public interface IComparisonContext
{
    IInputFile LeftInput { get; }

    IInputFile RightInput { get; }

    ComparisonLaunchSettings Settings { get; }
}
