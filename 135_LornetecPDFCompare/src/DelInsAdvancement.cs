namespace Lornetec.PDF.Compare
{
    /// <summary>
    /// determines whether the left/right side of the diff content can advance to the next change.
    /// </summary>
    public class DelInsAdvancement
    {
        /// <summary>
        /// True when that side may advance to the next change.
        /// </summary>
        public bool Left { get; set; }
        public bool Right { get; set; }
    }
}
