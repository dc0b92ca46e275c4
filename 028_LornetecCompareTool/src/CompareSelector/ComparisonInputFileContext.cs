using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Holds information about files and the layout they should be shown within the Overview step
/// of the wizard.
/// </summary>
/// <param name="Files">Tuples of the original and modified file.</param>
/// <param name="Layout">Layout of the comparison.</param>
public record ComparisonInputFileContext(
    IReadOnlyList<(IInputFile Original, IInputFile Modified)> Files,
    ComparisonLayout Layout = ComparisonLayout.Single);
