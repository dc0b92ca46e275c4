using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal abstract class DiffElement : IDiffElement
    {
        private readonly string _type;

        public ChangeType ChangeType { get; }

        public IReadOnlyCollection<IDiffElement>? Children { get; }
        public IReadOnlyXElement? LeftParent { get; }
        public IReadOnlyXElement? RightParent { get; }

        protected DiffElement(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType, string type = null)
        {
            // A null children argument stays null rather than becoming empty, and ToSimpleString
            // treats null as no children.
            Children = children?.ToReadOnlyCollection();
            LeftParent = leftParent;
            RightParent = rightParent;
            ChangeType = changeType;
            // When no type name is given, the runtime class name is used as the label in ToString.
            _type = type ?? GetType().Name;
        }

        /// <summary>
        /// Converts the known differences that happened between the list of <see cref="Children"/>
        /// with the corresponding generic L and R parent, where all the parts of this union of differences 
        /// are contained.
        /// </summary>
        public virtual IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            // By default each diff element produces exactly one XElement; subclasses override this
            // when they produce zero or several.
            yield return ToXElement(state);
        }

        public override string ToString()
        {
            return $"{_type}<{ToSimpleString()}>";
        }

        public virtual string ToSimpleString()
        {
            // Children's strings are concatenated with no separator, so a class with no children
            // yields an empty string.
            string divider = "";
            return string.Join(divider, Children?.Select(c => c.ToSimpleString()) ?? Enumerable.Empty<string>());
        }

        /// <summary>
        /// This object is meant to describe a valid, postcomparison union of difference elements. For a valid state, each
        /// difference atom much contain the direct element parent corresponding to the atom. For example, a difference 
        /// atom relating to a tab must have a tab element, so this method may not be called if for a DifferenceAtom, the
        /// LeftAtom contains only a tab and the RightAtom contains only a br element. In this case, that DifferenceAtom 
        /// is invalid and cannot belong to this union of differences. 
        /// </summary>
        protected static IReadOnlyXElement? FindLeftParent(IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            // The first difference atom that has a left atom decides the parent. Atoms without a
            // left side, such as pure inserts, are skipped, and null is returned when none has
            // one.
            return dAtoms.Select(dAtom => dAtom.LeftAtom?.Ancestors[depth]).WhereNotNull().FirstOrDefault();
        }

        /// <summary>
        /// This object is meant to describe a valid, postcomparison union of difference elements. For a valid state, each
        /// difference atom much contain the direct element parent corresponding to the atom. For example, a difference 
        /// atom relating to a tab must have a tab element, so this method may not be called if for a DifferenceAtom, the
        /// LeftAtom contains only a tab and the RightAtom contains only a br element. In this case, that DifferenceAtom 
        /// is invalid and cannot belong to this union of differences. 
        /// </summary>
        protected static IReadOnlyXElement? FindRightParent(IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            // Mirrors FindLeftParent: the first atom with a right atom supplies the ancestor at
            // the given depth, and null is returned when every atom has no right side.
            return dAtoms.Select(dAtom => dAtom.RightAtom?.Ancestors[depth]).WhereNotNull().FirstOrDefault();
        }

        /// <summary>
        /// Every class that derives from this needs to have a way of being transformed into a valid document format.
        /// </summary>
        protected abstract XElement ToXElement(ComparisonState state);
    }
}
