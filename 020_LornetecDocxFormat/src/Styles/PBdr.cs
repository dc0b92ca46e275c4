/*
 * Paragraph-border property whose children are merged by local name through the base class and
 * then put back in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
    /// <summary>
    /// A para border formatting element.
    /// </summary>
    public sealed partial class PBdr : MergedChildrenProperty
    {
        /// <inheritdoc />
        protected override IDictionary<string, IReadOnlyXElement> IndexedChildren =>
            Children.ToDictionaryIgnoringDoubles(e => e.Name.LocalName);

        /// <inheritdoc />
        protected override IEnumerable<IReadOnlyXElement> Reorder(IEnumerable<IReadOnlyXElement> children)
        {
            // OrderBy sorts each child by its position in this list and is stable. A child whose
            // name is absent gets IndexOf -1, so it sorts before top while keeping its relative
            // order.
            var order = new List<XName>
                { XNames.W.top, XNames.W.left, XNames.W.bottom, XNames.W.right, XNames.W.between, XNames.W.bar };
            return children
                .OrderBy(x => order.IndexOf(x.Name))
                .ToList();
        }
    }
}
