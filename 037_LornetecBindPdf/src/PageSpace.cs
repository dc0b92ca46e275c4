/*
 * Maps PdfPig letter geometry into a page's user space. Of builds one PageSpace per page, which
 * holds the page-to-user transform, the intersection of the CropBox and MediaBox, and the CropBox
 * size. BoxOf and InkOf turn a letter's loose glyph rectangle into a four-corner quad. InkOf first
 * widens that rectangle toward the letter's bounding box, measured in the loose box's own edge
 * basis. Corners are built in page space and then passed through ToUser; a loose box with
 * near-zero area falls back to a quad built on the baseline.
 */
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;

using Lornetec.Bind.Text;
using PageSize = Lornetec.Bind.Text.PageSize;

namespace Lornetec.Bind.Pdf
{
    /// <summary>
    /// User-space box geometry for the letters of one PDF page: the visible
    /// area, the page size, and per-letter layout and ink quads.
    /// </summary>
    internal sealed class PageSpace
    {
        /// <summary>
        /// Transform from PigSpace.ToUser; every point returned by ToUser, BoxOf and InkOf goes
        /// through it.
        /// </summary>
        private readonly Affine toUser;
        private readonly Quad visible;   // CropBox ∩ MediaBox
        private readonly PageSize size;  // CropBox dimensions

        private PageSpace(UglyToad.PdfPig.Content.Page page)
        {
            // Stage.Mark() was called here: the Stage type is declared nowhere in the project
            toUser = PigSpace.ToUser(page);
            // The overlap takes the larger left and bottom edges and the smaller right and top
            // edges. For example, a crop of 0..600 inside a media box of 10..612 gives left 10 and
            // width 590. These coordinates go straight into the quad without passing through
            // toUser.
            PdfRectangle inner = page.CropBox.Bounds, outer = page.MediaBox.Bounds;
            double l = System.Math.Max(inner.Left, outer.Left);
            double d = System.Math.Max(inner.Bottom, outer.Bottom);
            visible = Quad.FromRect((float)l, (float)d,
                (float)(System.Math.Min(inner.Right, outer.Right) - l),
                (float)(System.Math.Min(inner.Top, outer.Top) - d));
            // Only the CropBox is used here, not the intersection, so Size can exceed Visible.
            size = new PageSize((float)inner.Width, (float)inner.Height);
        }

        public Quad Visible => visible;

        /// <summary>Page size taken from the CropBox.</summary>
        public PageSize Size => size;

        /// <summary>
        /// Each call builds a new instance and recomputes the transform and boxes.
        /// </summary>
        public static PageSpace Of(UglyToad.PdfPig.Content.Page page) => new PageSpace(page);

        /// <summary>Page-space point to user space.</summary>
        public Lornetec.Bind.Text.PdfPoint ToUser(UglyToad.PdfPig.Core.PdfPoint p)
        { var (x, y) = toUser.Apply(p.X, p.Y); return new Lornetec.Bind.Text.PdfPoint((float)x, (float)y); }

        /// <summary>
        /// Layout quad: the loose glyph box itself, with unit extents on both edges.
        /// </summary>
        public Quad BoxOf(UglyToad.PdfPig.Content.Letter letter) => Box(letter, false);

        public Quad InkOf(UglyToad.PdfPig.Content.Letter letter) => Box(letter, true);

        /// <summary>
        /// Treats the loose box as a parallelogram with its origin at BottomLeft, edge u to
        /// BottomRight and edge v to TopLeft. Each corner is BottomLeft + a·u + b·v, where a and b
        /// are the extents returned by InkExtents, or 0..1 for layout.
        /// </summary>
        private Quad Box(UglyToad.PdfPig.Content.Letter letter, bool ink)
        {
            PdfRectangle box = letter.GlyphRectangleLoose;
            if (box.Width * box.Height > 1e-6)
            {
                var (left, right, bottom, top) = ink ? InkExtents(box, letter)
                    : (0d, 1d, 0d, 1d);
                double ux = box.BottomRight.X - box.BottomLeft.X,
                    uy = box.BottomRight.Y - box.BottomLeft.Y;
                double vx = box.TopLeft.X - box.BottomLeft.X,
                    vy = box.TopLeft.Y - box.BottomLeft.Y;
                return new Quad(
                    Corner(left, bottom, ref box, ref ux, ref uy, ref vx, ref vy),
                    Corner(right, bottom, ref box, ref ux, ref uy, ref vx, ref vy),
                    Corner(right, top, ref box, ref ux, ref uy, ref vx, ref vy),
                    Corner(left, top, ref box, ref ux, ref uy, ref vx, ref vy));
            }
            // Degenerate glyph box: fall back to a quad built on the baseline.
            return BaselineBox(letter);
        }

        // Ink extents of the letter's bounding box, expressed in the basis of
        // the loose box (which spans 0..1 on both axes).
        private static (double Left, double Right, double Bottom, double Top)
            InkExtents(PdfRectangle a, UglyToad.PdfPig.Content.Letter letter)
        {
            PdfRectangle box = letter.BoundingBox;
            double ux = a.BottomRight.X - a.BottomLeft.X,
                uy = a.BottomRight.Y - a.BottomLeft.Y;
            double vx = a.TopLeft.X - a.BottomLeft.X,
                vy = a.TopLeft.Y - a.BottomLeft.Y;
            // Cross product of u and v. When it is near zero the basis is degenerate and ToBox
            // would divide by it, so the code returns unit extents instead.
            double det = ux * vy - uy * vx;
            double uu = System.Math.Sqrt(ux * ux + uy * uy);
            if (box.Width * box.Height <= 1e-6 || System.Math.Abs(det) <= 1e-9
                || letter.PointSize <= 0)
                return (0.0, 1.0, 0.0, 1.0);
            double minX = double.MaxValue, maxX = double.MinValue,
                minY = double.MaxValue, maxY = double.MinValue;
            System.ReadOnlySpan<UglyToad.PdfPig.Core.PdfPoint> outline = [
                box.BottomLeft, box.BottomRight, box.TopRight, box.TopLeft ];
            // Each bounding-box corner is converted into box coordinates, and its min and max are
            // collected per axis.
            foreach (var v in outline)
            {
                var (x, y) = ToBox(v, ref a, ref ux, ref uy, ref vx, ref vy);
                minX = System.Math.Min(minX, x);
                maxX = System.Math.Max(maxX, x);
                minY = System.Math.Min(minY, y);
                maxY = System.Math.Max(maxY, y);
            }
            // Perpendicular height of the parallelogram, used to convert page lengths into
            // fractions of v. For u=(10,0), v=(0,20) and point size 12, det is 200 and uu is 10,
            // so height is 20, fontSize 0.6 and pad 0.0025.
            double height = System.Math.Abs(det) / uu;
            double fontSize = letter.PointSize / height;
            double pad = 0.05 / height;
            double baseline = ToBox(letter.StartBaseLine,
                ref a, ref ux, ref uy, ref vx, ref vy).Item2;
            // The returned bottom is never above 0 and never below low; the returned top is never
            // below 1 and never above high. For a baseline at 0.2 with fontSize 0.6, low becomes
            // 0.0025, so the bottom stays 0.
            double low = System.Math.Min(baseline - 0.25d * fontSize, 0d) + pad;
            double high = System.Math.Max(baseline + fontSize, 1d) - pad;
            // Horizontal widening applies only when the ink width along u, in page units, is at
            // most the loose width plus half the point size; otherwise x stays 0..1.
            bool plusExtents = (maxX - minX) * uu <= uu + 0.5 * letter.PointSize;
            return (plusExtents
                    ? System.Math.Min(0.0, minX) : 0.0,
                plusExtents ? System.Math.Max(1.0, maxX) : 1.0,
                System.Math.Min(0.0, System.Math.Max(minY, low)),
                System.Math.Max(1.0, System.Math.Min(maxY, high)));
        }

        /// <summary>
        /// For a baseline from (0,0) to (10,0) at size 12, the quad is (0,0), (10,0), (10,12),
        /// (0,12). A zero-length baseline falls back to straight up.
        /// </summary>
        private Quad BaselineBox(UglyToad.PdfPig.Content.Letter a)
        {
            // Up is the baseline's left normal; the height is the point size.
            UglyToad.PdfPig.Core.PdfPoint start = a.StartBaseLine, end = a.EndBaseLine;
            double dx = end.X - start.X, dy = end.Y - start.Y, len = System.Math.Sqrt(dx * dx + dy * dy);
            double hx, hy;
            if (len > 1e-9)
            {
                hx = -dy / len * a.PointSize;
                hy = dx / len * a.PointSize;
            }
            else
            {
                hx = 0d;
                hy = a.PointSize;
            }
            return new Quad(ToUser(start),
                ToUser(end),
                ToUser(new UglyToad.PdfPig.Core.PdfPoint(end.X + hx, end.Y + hy)),
                ToUser(new UglyToad.PdfPig.Core.PdfPoint(start.X + hx, start.Y + hy)));
        }

        /// <summary>
        /// User-space boundingRect of a quad.
        /// </summary>
        public static (float Left, float Bottom, float Right, float Top) Bounds(Quad q) =>
            (System.Math.Min(System.Math.Min(q.P0.X, q.P1.X), System.Math.Min(q.P2.X, q.P3.X)),
             System.Math.Min(System.Math.Min(q.P0.Y, q.P1.Y), System.Math.Min(q.P2.Y, q.P3.Y)),
             System.Math.Max(System.Math.Max(q.P0.X, q.P1.X), System.Math.Max(q.P2.X, q.P3.X)),
             System.Math.Max(System.Math.Max(q.P0.Y, q.P1.Y), System.Math.Max(q.P2.Y, q.P3.Y)));

        /// <summary>
        /// Inverse of ToBox: maps box coordinates (a, b) back to page space, then to user space.
        /// </summary>
        private Lornetec.Bind.Text.PdfPoint Corner(double a, double b, ref PdfRectangle c
            , ref double ux, ref double uy, ref double vx, ref double vy)
            => ToUser(new UglyToad.PdfPig.Core.PdfPoint(
                c.BottomLeft.X + ux * a + vx * b, c.BottomLeft.Y + uy * a + vy * b));

        /// <summary>
        /// Solves dx = x·ux + y·vx and dy = x·uy + y·vy by Cramer's rule. Callers must keep the
        /// determinant away from zero.
        /// </summary>
        private static (double X, double Y) ToBox(UglyToad.PdfPig.Core.PdfPoint p,
            ref PdfRectangle a, ref double ux, ref double uy, ref double vx, ref double vy)
        {
            double dx = p.X - a.BottomLeft.X, dy = p.Y - a.BottomLeft.Y;
            return ((vy * dx - vx * dy) / (ux * vy - uy * vx),
                (ux * dy - uy * dx) / (ux * vy - uy * vx));
        }
    }
}
