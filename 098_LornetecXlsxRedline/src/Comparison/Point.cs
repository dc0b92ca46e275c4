namespace Lornetec.Xlsx.Redline.Comparison;

/// <summary>
/// A two-dimensional point in Excel terms. i.e. (Column, Row).
/// </summary>
internal readonly record struct Point(int X, int Y)
{
  /// <summary>
  /// Yields (column, row), matching the X and Y order.
  /// </summary>
  public void Deconstruct(out int X, out int Y)
  {
    X = this.X;
    Y = this.Y;
  }
};
