namespace Lornetec.Pptx.Redline.Comparison
{
    /// <param name="Row">An int value representing the row of a cell</param>
    /// <param name="Col">An int value representing the column of a cell</param>
    internal readonly record struct CellRef(int Row, int Col)
    {
        /// <summary>
        /// Zero-based or not, Row and Col print as stored.
        /// </summary>
        public override string ToString()
        {
            return $"Cell[{Row}, {Col}]";
        }
    };
}
