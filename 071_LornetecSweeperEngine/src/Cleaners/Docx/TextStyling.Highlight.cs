using Lornetec.Docx.Format.Styles;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx
{
    internal partial class TextStyling
    {
        /// <summary>
        /// Returns <c>true</c> iff the run's effective formatting carries a <c>w:highlight</c> that
        /// paints a colour (a highlight of "none" paints nothing).
        /// </summary>
        private static bool HasHighlight(RunProperties runProps)
        {
            return runProps.TryGet<Highlight>(out var highlight) && highlight.Extract() is not null;
        }
    }
}
