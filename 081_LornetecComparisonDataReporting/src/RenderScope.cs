/*
 * An immutable value that carries the shared RenderContext into nested rendering, together with
 * the current role and whether output is inside a table cell or link text.
 */
namespace Lornetec.ComparisonData.Reporting
{

    internal readonly struct RenderScope
    {
        private readonly RenderContext _context;

        private readonly bool _inCell;

        private readonly bool _inLinkText;

        private readonly RenderRole _role;

        public RenderContext Context => _context;

        public bool InCell => _inCell;

        public bool InLinkText => _inLinkText;

        public RenderRole Role => _role;

        /// <summary>
        /// Link-text state defaults to false.
        /// </summary>
        public RenderScope(RenderContext context, bool inCell, RenderRole role, bool inLinkText = false)
        {
            _context = context;
            _inCell = inCell;
            _role = role;
            _inLinkText = inLinkText;
        }
    }

}
