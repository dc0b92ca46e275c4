/*
 * Turns an mc:AlternateContent difference into output by branching on its change type. Matched
 * pairs have their mc:Choice and mc:Fallback children compared pairwise. Inserted or deleted
 * elements have both branches passed through the inserter or deleter. The aligned-insert case
 * looks up its left counterpart in the state's pre-aligned elements. Every path rebuilds a fresh
 * AlternateContent element around the processed branches, using the part context held in the
 * comparison state.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;

using System;
using System.Linq;

namespace Lornetec.Docx.Compare.DiffElements
{
    /// <summary>
    /// Represents a mc:AlternateContent element.
    /// </summary>
    internal class DiffAlternateContent : DiffElement
    {
        private DiffAlternateContent (IEnumerable<IDiffElement> children,
                                      IReadOnlyXElement leftParent,
                                      IReadOnlyXElement rightParent,
                                      ChangeType changeType)
            : base (children, leftParent, rightParent, changeType)
        {
        }

        /// <summary>
        /// Like DefaultElement, this keeps the raw elements of both atoms and has no children. All
        /// processing is deferred to ToXElements.
        /// </summary>
        public static DiffAlternateContent From (IDifferenceAtom dAtom)
        {
            return new DiffAlternateContent(children: null,
                                            leftParent: dAtom.LeftAtom?.Element,
                                            rightParent: dAtom.RightAtom?.Element,
                                            changeType: dAtom.ChangeType);
        }

        protected override XElement ToXElement (ComparisonState state)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<XElement> ToXElements (ComparisonState state)
        {
            // Since the name of a drawing isn't unique, we can have an AlternateContent in the new file which 
            // doesn't match any drawings in the old file. We want to treat these numeric-prefixed drawings as inserts
            // but we won't have any info with regards to alt-content. As such, we should check to see if the parent
            // element was aligned in a pre-screening step and ignore the inserted element otherwise
            // This is equiv. to an insert case

            switch (ChangeType)
            {
                // Match needs both parents to be present, and both must contain a Choice and a
                // Fallback.
                case ChangeType.Match:
                {
                    return Compare(LeftParent, RightParent, state);
                }
                case ChangeType.Insert:
                {
                    return Insert(RightParent, state);
                }
                case ChangeType.Delete:
                {
                    return Delete(LeftParent, state);
                }
                case ChangeType.InsertAsMatch:
                {
                    // When the right element was not aligned earlier, it is emitted as an
                    // unchanged copy with no revision markup.
                    if (!state.PreAlignedElements.Contains(RightParent))
                    {
                        var ac = RightParent.AssertNotNull();
                        return new []{
                                 ac.Clone()
                        };
                    }

                    // A pre-aligned right element is compared against the left element it was
                    // aligned to, not against this atom's LeftParent.
                    return Compare(state.PreAlignedElements.GetAlignment(RightParent).Left, RightParent, state);
                }
                case ChangeType.DeleteAsNull:
                    return new List<XElement>(); // This should return empty and simply 'ignore'

                default:
                    // Any change type not listed above is rejected rather than silently dropped.
                    throw new InvalidCaseException(ChangeType);
            }
        }

        /// <summary>
        /// This is an iterator, so the assertions and comparisons run only when the caller
        /// enumerates the result. It yields exactly one element.
        /// </summary>
        private static IEnumerable<XElement> Compare (IReadOnlyXElement leftElement,
                                                      IReadOnlyXElement rightElement,
                                                      ComparisonState state)
        {
            Assert.That(
                leftElement.Name == XNames.MC.AlternateContent,
                $"{nameof(leftElement)}.Name == MC.AlternateContent");

            Assert.That(
                rightElement.Name == XNames.MC.AlternateContent,
                $"{nameof(rightElement)}.Name == MC.AlternateContent");

            // The left and right parts must both exist. The revision part is passed through
            // without a check.
            var leftPart = state.PartContext.LeftPart.AssertNotNull();
            var rightPart = state.PartContext.RightPart.AssertNotNull();
            var revisionPart = state.PartContext.RevisionPart;

            var leftChoice = leftElement
                .Element(XNames.MC.Choice)
                .AssertNotNull();

            var rightChoice = rightElement
                .Element(XNames.MC.Choice)
                .AssertNotNull();

            // The Choice branches are compared separately from the Fallback branches, so each
            // branch is diffed only against its own counterpart.
            var alternateChild = XElementComparer.Compare(leftChoice,
                                                          rightChoice,
                                                          leftPart,
                                                          rightPart,
                                                          revisionPart,
                                                          state);

            var leftFallback = leftElement
                .Element(XNames.MC.Fallback)
                .AssertNotNull();

            var rightFallback = rightElement
                .Element(XNames.MC.Fallback)
                .AssertNotNull();

            var fallbackChild = XElementComparer.Compare(leftFallback,
                                                         rightFallback,
                                                         leftPart,
                                                         rightPart,
                                                         revisionPart,
                                                         state);

            // The rebuilt AlternateContent contains only the two comparison results, placed in
            // Choice-then-Fallback order.
            yield return new XElement(XNames.MC.AlternateContent,
                                      alternateChild,
                                      fallbackChild);
        }

        /// <summary>
        /// This only needs the left part, because deleted content comes from the old document. Like
        /// Compare, it runs lazily and yields one element.
        /// </summary>
        private static IEnumerable<XElement> Delete (IReadOnlyXElement altContent,
                                                     ComparisonState state)
        {
            Assert.That(
                altContent.Name == XNames.MC.AlternateContent,
                $"{nameof(altContent)}.Name == MC.AlternateContent");

            var leftPart = state.PartContext.LeftPart.AssertNotNull();
            var revisionPart = state.PartContext.RevisionPart;
            var choice = altContent.Element(XNames.MC.Choice).AssertNotNull();
            // revised children and choice attributes
            var revisedChoiceChildren = XElementDeleter
                                                    .DeleteChildren(choice, leftPart, revisionPart, state)
                                                    .ToArray();

            // The original Choice attributes are copied onto the rebuilt mc:Choice so the wrapper
            // keeps them next to the deleted children.
            var revChoiceAttribs = choice.Attributes().ToArray();
            var revFallbackChildren = XElementDeleter
                .DeleteChildren(altContent.Element(XNames.MC.Fallback).AssertNotNull(), leftPart, revisionPart, state)
                .ToArray();
            // The Choice and Fallback wrappers are built fresh, and only their children go through
            // the deleter.
            yield return new XElement(XNames.MC.AlternateContent,
                                      new XElement(XNames.MC.Choice, revChoiceAttribs, revisedChoiceChildren),
                                      new XElement(XNames.MC.Fallback, revFallbackChildren));
        }

        /// <summary>
        /// This mirrors Delete but reads from the right part, because inserted content comes from
        /// the new document.
        /// </summary>
        private static IEnumerable<XElement> Insert (IReadOnlyXElement altContent,
                                                     ComparisonState state)
        {
            Assert.That(
                altContent.Name == XNames.MC.AlternateContent,
                $"{nameof(altContent)}.Name == MC.AlternateContent");

            var rightPart = state.PartContext.RightPart.AssertNotNull();
            var revisionPart = state.PartContext.RevisionPart;
            var choice = altContent.Element(XNames.MC.Choice).AssertNotNull();
            // revised children and choice attributes
            var revisedChoiceChildren = XElementInserter
                                                    .InsertChildren(choice, rightPart, revisionPart, state)
                                                    .ToArray();

            // As in Delete, the Choice attributes are carried over unchanged onto the rebuilt
            // wrapper.
            var revChoiceAttribs = choice.Attributes().ToArray();
            var revFallbackChildren = XElementInserter
                .InsertChildren(altContent.Element(XNames.MC.Fallback).AssertNotNull(), rightPart, revisionPart, state)
                .ToArray();
            // The result has the same shape as in Delete: a new AlternateContent with a Choice
            // holding the processed children and a Fallback.
            yield return new XElement(XNames.MC.AlternateContent,
                                      new XElement(XNames.MC.Choice, revChoiceAttribs, revisedChoiceChildren),
                                      new XElement(XNames.MC.Fallback, revFallbackChildren));
        }
    }
}
