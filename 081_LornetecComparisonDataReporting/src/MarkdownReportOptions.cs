/*
 * Holds the highlight and contrast colour strings used for each kind of comparison operation.
 * OperationShades stores one immutable pair, and OperationTheme gives one pair per operation kind,
 * with preset values and a shared static instance.
 */
namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// Pairs a highlight colour with a contrast colour, both stored exactly as passed and never
    /// validated or changed afterwards.
    /// </summary>
    public sealed class OperationShades
    {
        private readonly string m_highlight;
        private readonly string m_contrast;

        public string Highlight { get => m_highlight; }
        public string HighlightContrast { get => m_contrast; }

        public OperationShades(string highlight, string highlightContrast)
        {
            m_highlight = highlight;
            m_contrast = highlightContrast;
        }
    }

    /// <summary>
    /// Every property starts with its own new OperationShades, so replacing one operation's shades
    /// leaves the others untouched.
    /// </summary>
    public sealed class OperationTheme
    {
        public OperationShades Delete { get; set; } = new OperationShades("hsla(358, 100%, 70%, 0.35)", "#212121");
        public OperationShades ReplaceDelete { get; set; } = new OperationShades("hsla(358, 100%, 70%, 0.35)", "#212121");
        public OperationShades Insert { get; set; } = new OperationShades("rgba(5, 99, 193, 0.25)", "#212121");
        public OperationShades ReplaceInsert { get; set; } = new OperationShades("rgba(5, 99, 193, 0.25)", "#212121");
        public OperationShades MoveTo { get; set; } = new OperationShades("rgba(91, 193, 165, 0.25)", "#212121");
        public OperationShades MoveFrom { get; set; } = new OperationShades("rgba(91, 193, 165, 0.25)", "#212121");
        public OperationShades Match { get; set; }  = new OperationShades("transparent", "#212121");
        public OperationShades Ignore { get; set; }  = new OperationShades("rgb(204,204,204,0.65)", "#212121");
        public OperationShades Modify { get; set; }  = new OperationShades("rgba(5, 99, 193, 0.25)", "#212121");

        /// <summary>
        /// Created once when the type is first used; because the properties have setters, any
        /// change made through Default is seen by every later reader of Default.
        /// </summary>
        public static OperationTheme Default { get; } = new OperationTheme();
    }
}
