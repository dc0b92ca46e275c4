namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

/// <summary>
/// Which way an arrowhead points.
/// </summary>
internal enum ArrowDirection
{
    Left,
    Right,
}
