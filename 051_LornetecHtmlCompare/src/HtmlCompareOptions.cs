namespace Lornetec.Html.Compare
{
    /// <summary>
    /// Contains html compare options.
    /// </summary>
    public record HtmlCompareOptions
    {
        /// <summary>
        /// Controls whole-diff grouping behavior after the higher-level comparison has produced
        /// an initial diff. For example, `Auto` applies whole-diff grouping, while `None` leaves
        /// that adjusted diff output unchanged.
        /// </summary>
        public LayoutOptimisation LayoutOptimisation { get; init; }

        /// <summary>
        /// Gets or sets a value indicating whether to compare images.
        /// When set to <see langword="true"/>, the comparison will be done using images.
        /// When set to <see langword="false"/>, the images will be replaced with placeholder text.
        /// </summary>
        public bool CompareImages { get; init; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to mark all cells within tables as unchanged.
        /// When set to <see langword="true"/>, cells are treated as equal.
        /// When set to <see langword="false"/>, cells will be compared.
        /// </summary>
        public bool IgnoreTables { get; init; }
    }
}
