namespace Lornetec.Docx.Model.Content
{
    public partial class Table
    {
        /// <summary>
        /// Copies the rows, the grid and the style; as in CloneWithoutChildren, the grid and the
        /// style object are shared with the source. Rows that already have a parent are cloned as
        /// they are added.
        /// </summary>
        protected Table(Table other)
            : this(other.Elements(), other.Grid)
        {
            _style = other.Style;
        }
    }
}
