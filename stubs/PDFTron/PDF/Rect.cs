// Stand-in for PDFTron's pdftron.PDF.Rect (package not served): only the members the parts call.

namespace pdftron.PDF
{
    public class Rect
    {
        public double x1;
        public double y1;
        public double x2;
        public double y2;

        public Rect()
        {
        }

        public Rect(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        /// <summary>Orders the corners so x1 &lt;= x2 and y1 &lt;= y2.</summary>
        public void Normalize()
        {
            if (x1 > x2)
            {
                (x1, x2) = (x2, x1);
            }

            if (y1 > y2)
            {
                (y1, y2) = (y2, y1);
            }
        }
    }
}
