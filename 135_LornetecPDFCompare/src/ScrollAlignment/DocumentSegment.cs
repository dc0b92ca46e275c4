/*
 * Maps between a fraction of a stretch and a position in it: with Start 100 and End 300, fraction
 * 0.25 gives 150, and 150 gives back 0.25.
 */
namespace Lornetec.PDF.Compare.ScrollAlignment
{
    public class DocumentSegment
    {
        public readonly DocumentPosition Start;
        public readonly DocumentPosition End;

        public double LengthInPoints
        {
            get { return End.PositionInPoints - Start.PositionInPoints; }
        }

        public DocumentSegment(DocumentPosition start, DocumentPosition end)
        {
            Start = start;
            End = end;
        }

        public DocumentPosition Interpolate(double fraction)
        {
            return new DocumentPosition(Start.PositionInPoints + fraction*LengthInPoints);
        }

        public double FractionWithin(DocumentPosition documentPosition)
        {
            // A zero-length segment divides by zero here, giving infinity or NaN rather than an
            // exception.
            return (documentPosition.PositionInPoints - Start.PositionInPoints)/LengthInPoints;
        }
    }
}
