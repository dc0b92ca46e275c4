/*
 * Wraps child diff elements as an insertion (ChangeType.Insert) and renders them as one w:ins
 * element carrying revision attributes from the comparison state's config helper. Instances come
 * only from From, with no left or right parent. The children are rendered first, and their
 * combined output becomes the content of the wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class Ins : DiffElement
    {
        private Ins(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent)
            : base(children, leftParent, rightParent, ChangeType.Insert)
        {
        }

        public static Ins From(IEnumerable<IDiffElement> children)
        {
            return new Ins(children, null, null);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            // Ins overrides ToXElements directly, so its own rendering never takes this
            // single-element path.
            throw new NotSupportedException();
        }

        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            List<XElement> contentXmlList = Children
                .SelectMany(c => c.ToXElements(state))
                .ToList();
            // If the children render to nothing, no output is produced at all, rather than an
            // empty w:ins.
            if (!contentXmlList.Any())
            {
                yield break;
            }

            yield return new XElement(
                XNames.W.ins,
                state.ConfigHelper.GetRevisionAttributes(),
                contentXmlList);
        }
    }
}
