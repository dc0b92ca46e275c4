namespace Lornetec.PDF.Compare.ScrollAlignment
{
    /// <summary>
    /// Which boundary of an aligned segment an alignment event marks. Start is declared before End,
    /// so at one position Start events sort before End events, which the DP relies on.
    /// </summary>
    internal enum AlignmentEventType
    {
        Start,
        End,
    }
}
