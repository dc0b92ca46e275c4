namespace Lornetec.PDF.Compare.StylesDiff
{
    /// <summary>
    /// Represents character positions in the underlying text document where styles (fonts) are different between two sides.
    /// </summary>
    public class StylesDiffItem
    {
        /// <summary>
        /// The same positions apply to both sides, so the two texts are assumed to line up
        /// character for character.
        /// </summary>
        public StylesDiffItem(int from, int to, FontDataLite fontLeft, FontDataLite fontRight)
        {
            this.from = from;
            this.to = to;
            this.fontLeft = fontLeft;
            this.fontRight = fontRight;
        }

        private readonly int from;
        private readonly int to;
        private readonly FontDataLite fontLeft;
        private readonly FontDataLite fontRight;

        /// <example>
        /// xxxxx|yyyyyyyyy
        ///       start
        /// </example>
        public int From => from;

        /// <example>
        /// xxxxx|yyyyyyyyy
        /// end
        /// </example>
        public int To => to;

        public FontDataLite FontLeft => fontLeft;
        public FontDataLite FontRight => fontRight;
    }
}
