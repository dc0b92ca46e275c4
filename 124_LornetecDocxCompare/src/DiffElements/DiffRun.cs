/*
 * Rebuilds a w:r run for the comparison output from a diff node whose children are
 * already-compared atoms. From picks the left and right source runs at the given depth and takes
 * the change type shared by the atoms. ToXElements renders the children and, only when they
 * produce output, wraps them in a new w:r whose run properties depend on that change type. For a
 * Match, DiffRunProperty builds the properties from both source runs and can add a w:rPrChange
 * record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    /// <summary>
    /// Run element, which has an aggregate of elements it contains within itself and a children based with atoms.
    /// </summary>
    internal sealed class DiffRun : DiffElement
    {
        private DiffRun(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
            : base(children, leftParent, rightParent, changeType)
        {
        }

        /// <summary>
        /// Indexing element zero means the atom list must not be empty. The assert requires every
        /// atom to have the same change type as the first, so one run does not mix, for example,
        /// inserted and deleted text.
        /// </summary>
        public static DiffRun From(IEnumerable<IDiffElement> children, IReadOnlyList<IDifferenceAtom> differenceAtoms, int depth)
        {
            var leftParent = FindLeftParent(differenceAtoms, depth);
            var rightParent = FindRightParent(differenceAtoms, depth);
            var changeType = differenceAtoms[0].ChangeType;

            Assert.That(differenceAtoms.All(a => a.ChangeType == changeType), "differenceAtoms.All(a => a.ChangeType == changeType)");

            return new DiffRun(children, leftParent, rightParent, changeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            // Output is produced by ToXElements, which can yield no element at all, so this
            // single-element path is not supported.
            throw new NotSupportedException();
        }

        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            XElement[] children = GetChildren(state).ToArray();
            // If the children render to nothing, the run is dropped rather than emitted as a w:r
            // holding only properties.
            if (children.Any())
            {
                var result = new XElement(XNames.W.r);
                XElement runProperties = GetRPr(state);
                // Properties are added before the content, so w:rPr is the first child of the run.
                result.Add(runProperties);
                result.Add(children);

                yield return result;
            }
        }

        private XElement GetRPr(ComparisonState state)
        {
            Assert.That(RightParent == null || RightParent.Name == XNames.W.r, "RightParent is null || RightParent.Name == W.r");
            Assert.That(LeftParent == null || LeftParent.Name == XNames.W.r, "LeftParent is null || LeftParent.Name == W.r");

            XElement PrRight = RightParent?.Element(XNames.W.rPr) as XElement
                ?? new XElement(XNames.W.rPr);
            XElement PrLeft  = LeftParent?.Element(XNames.W.rPr) as XElement
                ?? new XElement(XNames.W.rPr);

            // Delete, Cut and the other left-side cases take the left run's properties, and
            // Insert, InsertAsMatch and Paste take the right run's. Only Match compares both
            // sides. Any other value, such as NotApplicable, throws. Each Pr value falls back to a
            // new empty w:rPr when the parent is null, has no w:rPr, or the found element is not
            // an XElement.
            return ChangeType switch
            {
                ChangeType.Match => GetRPrWithChanges(RightParent, LeftParent, state),
                ChangeType.Delete => PrLeft,
                ChangeType.Insert => PrRight,
                ChangeType.Cut => PrLeft,
                ChangeType.Paste => PrRight,
                ChangeType.DeleteAsMatch => PrLeft,
                ChangeType.InsertAsMatch => PrRight,
                ChangeType.DeleteAsNull => PrLeft,
                _ => throw new InvalidCaseException(ChangeType)
            };
        }

        /// <summary>
        /// r is the current, right-side run and prevR the earlier, left-side one. They are passed
        /// to DiffRunProperty.From as left prevR and right r, and the first produced element is
        /// returned.
        /// </summary>
        public static XElement GetRPrWithChanges(IReadOnlyXElement r, IReadOnlyXElement prevR, ComparisonState state)
        {
            return DiffRunProperty.From(prevR, r).ToXElements(state).First();
        }

        private IEnumerable<XElement> GetChildren(ComparisonState state)
        {
            // When Children is null the null-conditional gives null, and an empty sequence is
            // returned instead.
            List<XElement> result = Children?.SelectMany(c => c.ToXElements(state)).ToList();
            return result ?? Enumerable.Empty<XElement>();
        }
    }
}
