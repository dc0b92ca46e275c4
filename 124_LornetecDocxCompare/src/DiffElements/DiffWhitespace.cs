using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    /// <summary>
    /// Represents a union of differences that occurred within a run or paragraph property in a word document. This can only
    /// have one difference which is a <c>&lt;w:t\&gt;</c> but we don't take advantage of that fact apart from in the <see cref="DiffElement.ToSimpleString"/>
    /// method.
    /// </summary>
    internal class DiffWhitespace : DiffElement
    {
        private DiffWhitespace(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType) : 
            base(children: null, leftParent: leftParent, rightParent: rightParent, changeType: changeType)
        { }

        /// <summary>
        /// Constructs a new <see cref="DiffWhitespace"/> from a given <paramref name="dAtom"/>.
        /// </summary>
        /// <param name="dAtom">The <see cref="IDifferenceAtom"/></param>
        /// <returns>
        /// A <see cref="DiffWhitespace"/> with this relevant data.
        /// </returns>
        public static DiffWhitespace From(IDifferenceAtom dAtom)
        {
            return new DiffWhitespace(
                leftParent: dAtom.LeftAtom?.Element, 
                rightParent: dAtom.RightAtom?.Element,
                changeType: dAtom.ChangeType);
        }

        /// <summary>
        /// Called only if the whitespace element does not need to be compared and differences calculated. For example, 
        /// if no <see cref="DifferenceAtom"/> in the lineage from root to tab has differences, then there is no need
        /// to a comparison on the tab elements.
        /// <para>
        /// In this method, we don't actually need to do differencing and we can build a new XElement from left or right parents.
        /// </para>
        /// <para>
        /// This method should never be called
        /// </para>
        /// </summary>
        protected override XElement ToXElement(ComparisonState state)
        {
            // Whitespace is always emitted through ToXElements, so this single-element hook is
            // never used.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Converts the known differences that happened between both whitespaces.
        /// </summary>
        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            switch (ChangeType)
            {
                case ChangeType.Match:
                case ChangeType.InsertAsMatch:
                    // Match and InsertAsMatch both emit a clone of the right children unchanged,
                    // with no revision markup.
                    return RightParent.AssertNotNull().Clone().Elements();
                case ChangeType.DeleteAsMatch:
                    // DeleteAsMatch takes its content from the left side, because only the left
                    // parent is guaranteed to exist.
                    return LeftParent.AssertNotNull().Clone().Elements();
                case ChangeType.Delete:
                    XElement delElement = new XElement(
                        XNames.W.del, 
                        state.ConfigHelper.GetRevisionAttributes(),
                        PreserveChildDeletedText(LeftParent.AssertNotNull()));
                    return new[] { delElement }.AsEnumerable();
                case ChangeType.Insert:
                    XElement insElement = new XElement(
                        XNames.W.ins,
                        state.ConfigHelper.GetRevisionAttributes(),
                        RightParent.AssertNotNull().Elements().ToArray().AsEnumerable());
                    return new[] { insElement }.AsEnumerable();
                case ChangeType.DeleteAsNull:
                    // DeleteAsNull emits nothing, so the left whitespace is dropped without any
                    // revision mark.
                    return Enumerable.Empty<XElement>();
                default:
                    throw new InvalidCaseException(ChangeType);
            }
            
        }

        /// <summary>
        /// When deleting a &lt;w:t&gt; element that is nested within a &lt;w:pPr\&gt; element, we need to transform
        /// it into a &lt;w:delText&gt; element and also preserve the whitespace.
        /// </summary>
        private static List<XElement> PreserveChildDeletedText(IReadOnlyXElement leftParent)
        {
            // The left children are cloned first so that the w:t replacement below only touches
            // the copies and never the left document.
            List<XElement> children = leftParent.Elements().Select(c => c.Clone()).ToList();
            // Each w:t is replaced while the descendant sequence is being walked. BufferOne keeps
            // that walk from being broken by the element it is currently replacing.
            foreach (var child in children.SelectMany(c => c.Descendants(XNames.W.t)).BufferOne())
            {
                child.ReplaceWith(
                    new XElement(
                        name: XNames.W.delText,
                        XNames.XML.PreserveWhitespaceAttr(child.Value),
                        child.Value
                    )
                );
            }
            return children;
        }
    }
}
