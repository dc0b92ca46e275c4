/*
 * Holds matched left and right paragraph lists as one immutable record.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
    internal sealed record ParagraphGroup(IReadOnlyList<ParagraphUnit> Left, IReadOnlyList<ParagraphUnit> Right)
    {
        /// <summary>
        /// False unless set by an initializer or with-expression.
        /// </summary>
        public bool Recovered { get; init; }
    }
}
