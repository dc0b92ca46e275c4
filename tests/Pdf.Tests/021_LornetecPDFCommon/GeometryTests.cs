/*
 * Checks the PDF geometry primitives: the page change-of-basis transform, affine inverses, point
 * and vector arithmetic, shape tests on subpaths made with SubpathBuilder, path extension and
 * rectangle bounds and sanity checks. Rectangles are built as left, right, top, bottom, as the
 * crop comment and the BoundingRectangle case both show.
 */
using System;
using System.Linq;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using AssertionFailedException = Lornetec.Utilities.NetStandard.Diagnostics.AssertionFailedException;
using Xunit;
using LPoint = Lornetec.PDF.Common.Primitives.Point;
using LRectangle = Lornetec.PDF.Common.Primitives.Rectangle;
using Path = Lornetec.PDF.Common.Drawing.Path;

namespace Lornetec.Pdf.Tests;

public class GeometryTests
{
    [Fact]
    public void Unrotated_change_of_basis_maps_crop_top_left_to_origin_and_flips_y()
    {
        // Crop box in y-down page coordinates: left 10, right 610, top 800, bottom 1000.
        var crop = new LRectangle(10f, 610f, 800f, 1000f);

        // Zero quarter turns. The crop's top-left (10, 800) maps to (0, 0), and (15, 805), 5 right
        // and 5 down of it, maps to (5, -5): x is shifted by -10 while y is shifted by -800 and
        // negated.
        var transform = PageCoordinates.GetChangeOfBasisTransform(0, crop);

        Assert.Equal(new LPoint(0, 0), transform * crop.TopLeftCorner);
        Assert.Equal(new LPoint(5, -5), transform * new LPoint(15, 805));
    }

    [Fact]
    public void Negative_quarter_turns_wrap_around()
    {
        // Quarter turns wrap modulo 4, so -1 must give the same transform as 3.
        var crop = new LRectangle(0f, 100f, 0f, 200f);

        Assert.Equal(
            PageCoordinates.GetChangeOfBasisTransform(3, crop),
            PageCoordinates.GetChangeOfBasisTransform(-1, crop));
    }

    [Fact]
    public void Inverse_undoes_scale_and_offset()
    {
        // Scale by 2, then offset by (4, 6); the inverse scales by 0.5 and offsets by (-4/2, -6/2)
        // = (-2, -3).
        var transform = new AffineTransform(2, 0, 0, 2, 4, 6);

        var inverse = transform.Inverse;

        Assert.Equal(new AffineTransform(0.5f, 0, 0, 0.5f, -2, -3), inverse);
        // (1, 1) goes forward to (2+4, 2+6) = (6, 8) and back to (1, 1).
        Assert.Equal(new LPoint(1, 1), inverse * (transform * new LPoint(1, 1)));
    }

    [Fact]
    public void Degenerate_transform_has_no_inverse()
    {
        // The determinant is 1·0 − 0·0 = 0, so the inverse cannot exist.
        var flat = new AffineTransform(1, 0, 0, 0, 0, 0);

        Assert.Throws<InvalidOperationException>(() => flat.Inverse);
    }

    [Fact]
    public void Point_difference_is_vector_and_vector_moves_point()
    {
        var a = new LPoint(1, 2);
        var b = new LPoint(4, 6);

        // b − a = (3, 4), a vector of length 5; the squared distance is 3² + 4² = 25.
        var ab = b - a;

        Assert.Equal(5f, ab.Length);
        Assert.Equal(b, a + ab);
        Assert.Equal(25f, a.SquaredDistanceTo(b));
    }

    [Fact]
    public void Closed_four_sided_axis_aligned_path_is_a_rectangle()
    {
        // Corners (0,0), (10,0), (10,5), (0,5), closed, so the bounds run left 0, right 10, top 0,
        // bottom 5.
        var subpath = SubpathBuilder.StartAt(new LPoint(0, 0))
            .Line(new LPoint(10, 0)).Line(new LPoint(10, 5)).Line(new LPoint(0, 5))
            .Finish(closeSubpath: true);

        Assert.True(subpath.IsAxisAlignedRectangle);
        Assert.False(subpath.IsStraightLine);
        Assert.Equal(new LRectangle(0f, 10f, 0f, 5f), subpath.Bounds);
    }

    [Fact]
    public void Tilted_quadrilateral_is_not_axis_aligned()
    {
        // The right-hand corners are raised by one unit, so the bottom and top edges are no longer
        // parallel to the x axis.
        var subpath = SubpathBuilder.StartAt(new LPoint(0, 0))
            .Line(new LPoint(10, 1)).Line(new LPoint(10, 6)).Line(new LPoint(0, 5))
            .Finish(closeSubpath: true);

        Assert.False(subpath.IsAxisAlignedRectangle);
    }

    [Fact]
    public void Line_through_collinear_points_is_horizontal_and_straight()
    {
        // Line also accepts a Vector; with its y part zero, the test expects the line to stay
        // horizontal.
        var subpath = SubpathBuilder.StartAt(new LPoint(0, 3))
            .Line(new LPoint(4, 3)).Line(new Vector(5, 0))
            .Finish(closeSubpath: false);

        Assert.True(subpath.IsHorizontalLine);
        Assert.False(subpath.IsVerticalLine);
        Assert.True(subpath.IsStraightLine);
    }

    [Fact]
    public void Straight_and_rectangle_checks_reject_crooked_shapes_and_accept_split_lines()
    {
        // Two collinear segments along y = x still count as one straight line.
        var splitDiagonal = SubpathBuilder.StartAt(new LPoint(0, 0))
            .Line(new LPoint(1, 1)).Line(new LPoint(2, 2))
            .Finish(closeSubpath: false);
        // A Bezier arc is not straight, even though both its ends lie on y = 0.
        var arc = SubpathBuilder.StartAt(new LPoint(0, 0))
            .Bezier(new LPoint(0, 5), new LPoint(10, 5), new LPoint(10, 0))
            .Finish(closeSubpath: false);
        // Five points and open, so it cannot be a rectangle.
        var openStaircase = SubpathBuilder.StartAt(new LPoint(0, 0))
            .Line(new LPoint(1, 0)).Line(new LPoint(1, 1)).Line(new LPoint(2, 1)).Line(new LPoint(2, 2))
            .Finish(closeSubpath: false);
        // Four points and closed, but the closing edge from (2, 1) back to (0, 0) is diagonal, so
        // it is no rectangle of either kind.
        var closedStaircase = SubpathBuilder.StartAt(new LPoint(0, 0))
            .Line(new LPoint(1, 0)).Line(new LPoint(1, 1)).Line(new LPoint(2, 1))
            .Finish(closeSubpath: true);
        // The last point repeats the start before closing, leaving three distinct corners.
        var triangle = SubpathBuilder.StartAt(new LPoint(0, 0))
            .Line(new LPoint(4, 0)).Line(new LPoint(0, 3)).Line(new LPoint(0, 0))
            .Finish(closeSubpath: true);

        Assert.True(splitDiagonal.IsStraightLine);
        Assert.False(arc.IsStraightLine);
        Assert.False(openStaircase.IsAxisAlignedRectangle);
        Assert.False(closedStaircase.IsAxisAlignedRectangle);
        Assert.False(closedStaircase.IsArbitraryRectangle);
        Assert.False(triangle.IsArbitraryRectangle);
    }

    [Fact]
    public void Path_keeps_its_subpaths_when_extended()
    {
        var first = Path.CreateLine(new LPoint(0, 0), new LPoint(1, 0), null, BlendMode.Normal);

        // AddLine returns a new path: first keeps its single subpath, and second holds that same
        // subpath plus the new one.
        var second = first.AddLine(new LPoint(0, 1), new LPoint(1, 1));

        Assert.Single(first.Subpaths);
        Assert.Equal(2, second.Subpaths.Count);
        Assert.Equal(first.Subpaths[0], second.Subpaths[0]);
    }

    [Fact]
    public void Bounding_rectangle_covers_all_points()
    {
        // Min and max of x (-1, 5) and of y (2, 9) give left -1, right 5, top 2, bottom 9.
        var bounds = LRectangle.BoundingRectangle(new LPoint(3, 9), new LPoint(-1, 2), new LPoint(5, 4));

        Assert.Equal(new LRectangle(-1f, 5f, 2f, 9f), bounds);
    }

    [Fact]
    public void Rectangle_with_right_before_left_fails_the_sanity_check()
    {
        // Left 10 and right 0 fail the sanity check; ignoreSanityChecks builds the rectangle
        // anyway, with width right − left = 0 − 10 = -10.
        Assert.Throws<AssertionFailedException>(() => new LRectangle(10f, 0f, 0f, 5f));
        Assert.Equal(-10f, new LRectangle(10f, 0f, 0f, 5f, ignoreSanityChecks: true).Width);
    }
}
