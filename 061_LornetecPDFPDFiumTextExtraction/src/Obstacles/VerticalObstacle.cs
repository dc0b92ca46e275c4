/*
 * Describes a vertical line segment at a fixed X spanning StartY to EndY, with a colour that
 * defaults to black. Instances are ordered by X alone, while equality and hashing compare X,
 * StartY and EndY. So two segments at the same X compare as 0 without being equal. The colour
 * takes part in neither. The comparison operators treat null as smaller than any instance.
 */
using System;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Color = System.Drawing.Color;

namespace Lornetec.PDF.PDFiumTextExtraction.Obstacles
{
  public class VerticalObstacle : IObstacle, IComparable<VerticalObstacle>
  {
    public readonly double X;
    public readonly double StartY;
    public readonly double EndY;
    private readonly Color _color;

    public Color Color => _color;
    public Point StartPoint => new Point(X, StartY);
    public Point EndPoint => new Point(X, EndY);
    public double Length => EndY - StartY;
    /// <summary>
    /// Zero-width rectangle with its left and right edges both at X.
    /// </summary>
    public Rectangle Bounds => new Rectangle(X, X, StartY, EndY, false);

    public VerticalObstacle(double x, double startY, double endY, Color? color = null)
    {
      X = x;
      StartY = startY;
      EndY = endY;
      _color = color ?? Color.Black;

      // Requires a strictly positive Length; a zero or reversed span fails the assertion.
      Assert.That(EndY > StartY, "EndY > StartY");
    }

    public override string ToString()
    {
      return $"VerticalObstacle(x: {X}, startY: {StartY}, endY: {EndY})";
    }

    public int CompareTo(VerticalObstacle other)
    {
      // A null other sorts before this instance.
      if (ReferenceEquals(other, null))
        return 1;

      return X.CompareTo(other.X);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj))
        return true;

      // The exact type check stops an instance from equalling an instance of a derived type.
      return obj != null && obj.GetType() == GetType() && Equals((VerticalObstacle) obj);
    }

    public bool Equals(VerticalObstacle obstacle)
    {
      if (ReferenceEquals(this, obstacle))
        return true;

      if (ReferenceEquals(obstacle, null))
        return false;

      return X.Equals(obstacle.X) && StartY.Equals(obstacle.StartY) && EndY.Equals(obstacle.EndY);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Combines the three coordinates with the multiplier 397; unchecked lets overflow wrap
        // instead of throwing.
        int hashCode = X.GetHashCode();
        hashCode = (hashCode * 397) ^ StartY.GetHashCode();
        hashCode = (hashCode * 397) ^ EndY.GetHashCode();

        return hashCode;
      }
    }

    public static bool operator ==(VerticalObstacle left, VerticalObstacle right) =>  left?.Equals(right) ?? ReferenceEquals(right, null);

    public static bool operator !=(VerticalObstacle left, VerticalObstacle right) => !(left == right);

    /// <summary>
    /// With a null left, left &lt; right holds only when right is not null, which matches CompareTo
    /// placing null first. Two nulls give false here and true for &lt;=.
    /// </summary>
    public static bool operator <(VerticalObstacle left, VerticalObstacle right) => !ReferenceEquals(left, null) ? left.CompareTo(right) < 0 : !ReferenceEquals(right, null);

    public static bool operator <=(VerticalObstacle left, VerticalObstacle right) => ReferenceEquals(left, null) || left.CompareTo(right) <= 0;

    public static bool operator >(VerticalObstacle left, VerticalObstacle right) => !ReferenceEquals(left, null) && left.CompareTo(right) > 0;

    public static bool operator >=(VerticalObstacle left, VerticalObstacle right) => !ReferenceEquals(left, null) ? left.CompareTo(right) >= 0 : ReferenceEquals(right, null);
  }
}
