using System;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

/// <summary>
/// The connector lines drawn beside a row of the pairs grid: arrows out to the left or right
/// column, and vertical links to the rows above and below.
/// </summary>
[Flags]
public enum LineStyle
{
    None = 0,
    LeftArrow = 1,
    RightArrow = 2,
    Up = 4,
    Down = 8,

    /// <summary>Arrow toward the single input file's column, on the left.</summary>
    SingleInputDiagram = LeftArrow,

    /// <summary>Arrow toward the column of files it is compared with, on the right.</summary>
    ComparisonColumn = RightArrow,
}
