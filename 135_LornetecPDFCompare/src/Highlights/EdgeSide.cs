namespace Lornetec.PDF.Compare.Highlights;

/// <summary>
/// Which vertical side of the original rectangle a line came from.
/// </summary>
internal enum EdgeSide
{
    Left,
    Right,
}
