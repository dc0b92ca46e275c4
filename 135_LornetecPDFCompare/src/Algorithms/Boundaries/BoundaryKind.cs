namespace Lornetec.PDF.Compare.Algorithms.Boundaries;

/// <summary>
/// Which vertical side of the original rectangle an edge came from.
/// </summary>
internal enum BoundaryKind
{
    Left,
    Right,
}
