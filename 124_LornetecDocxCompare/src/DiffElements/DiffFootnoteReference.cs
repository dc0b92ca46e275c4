/*
 * Turns one footnote-reference atom from a document comparison into an output w:footnoteReference
 * element and records the footnote ids it refers to in the comparison state. From takes the
 * reference element at a given ancestor depth on each side, and ToXElements then chooses the
 * source of each attribute by change type: the left side for a delete, the right side for an
 * insert, and both sides for a match. The numbering value is renamed on the way, so the left value
 * lands under DR.previousNumberingValue and the right value under DR.currentNumberingValue, and
 * one element can carry both.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;
using static Lornetec.Utilities.NetStandard.Extensions.MiscExtensions;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffFootnoteReference : DiffElement
    {
        private DiffFootnoteReference(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType) : base(children, leftParent, rightParent, changeType) { }

        /// <summary>
        /// Takes the ancestor at index depth from each side's atom. A side with no atom gets a null
        /// parent, which suits the Insert and Delete cases of ToXElements, since they read only the
        /// side that is present.
        /// </summary>
        public static DiffFootnoteReference From(IDifferenceAtom differenceAtom, int depth)
        {
            var leftClosingReference = differenceAtom.LeftAtom?.Ancestors[depth];
            var rightClosingReference = differenceAtom.RightAtom?.Ancestors[depth];

            return new DiffFootnoteReference(null, leftClosingReference, rightClosingReference, differenceAtom.ChangeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Because this is an iterator, the ids are added to the FootnotesState lists only when the
        /// sequence is enumerated, and they are added again on every further enumeration.
        /// </summary>
        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            switch (ChangeType)
            {
                case ChangeType.Delete:
                {
                    // A deleted reference exists only on the left, so its id, its w:id and its
                    // previous numbering value all come from LeftParent.
                    var footnoteId = FootnoteId.From(LeftParent.AssertNotNull());
                    
                    state.FootnotesState.DeletedReferences.Add(footnoteId);

                    yield return new XElement(XNames.W.footnoteReference,
                        MustInheritAttribute(LeftParent, XNames.W.id, XNames.W.id),
                        MayInheritAttribute(LeftParent, XNames.W.customMarkFollows, XNames.W.customMarkFollows),
                        MayInheritAttribute(LeftParent, DR.numberingValue, DR.previousNumberingValue)
                        );

                    break;
                }
                case ChangeType.Insert:
                {
                    // An inserted reference exists only on the right, so only the current
                    // numbering value is copied here.
                    var footnoteId = FootnoteId.From(RightParent.AssertNotNull());
                    
                    state.FootnotesState.InsertedReferences.Add(footnoteId);

                    yield return new XElement(XNames.W.footnoteReference,
                        MustInheritAttribute(RightParent, XNames.W.id, XNames.W.id),
                        MayInheritAttribute(RightParent, XNames.W.customMarkFollows, XNames.W.customMarkFollows),
                        MayInheritAttribute(RightParent, DR.numberingValue, DR.currentNumberingValue)
                    );

                    break;
                }
                case ChangeType.Match:
                {
                    var leftFootnoteId = FootnoteId.From(LeftParent.AssertNotNull());
                    var rightFootnoteId = FootnoteId.From(RightParent.AssertNotNull());
                    
                    state.FootnotesState.MatchingReferences.Add((leftFootnoteId, rightFootnoteId));

                    // In a match the output w:id is the right id, and the left id is kept only in
                    // the MatchingReferences pair. Both numbering values are copied onto this one
                    // element.
                    yield return new XElement(XNames.W.footnoteReference,
                        MustInheritAttribute(RightParent, XNames.W.id, XNames.W.id),
                        MayInheritAttribute(RightParent ?? LeftParent, XNames.W.customMarkFollows, XNames.W.customMarkFollows),
                        MayInheritAttribute(LeftParent, DR.numberingValue, DR.previousNumberingValue),
                        MayInheritAttribute(RightParent, DR.numberingValue, DR.currentNumberingValue)
                    );

                    break;
                }
                default:
                {
                    throw new InvalidCaseException(ChangeType);
                }
            }
        }

        /// <summary>
        /// Copies a required attribute under a new name. The assertion checks only a value that was
        /// found, because a null element or a missing attribute ends the ?. chain before
        /// AssertNotNull runs.
        /// </summary>
        private static XAttribute MustInheritAttribute(IReadOnlyXElement element, XName sourceName, XName destName)
        {
            return new XAttribute(destName, element?.Attribute(sourceName)?.Value.AssertNotNull());
        }

        /// <summary>
        /// Yields zero or one attribute, so an absent optional attribute adds nothing to the new
        /// element rather than an empty attribute.
        /// </summary>
        private static IEnumerable<XAttribute> MayInheritAttribute(IReadOnlyXElement element, XName sourceName, XName destName)
        {
            if (element?.Attribute(sourceName)?.Value is {} v)
            {
                yield return new XAttribute(destName, v);
            }
        }
    }
}
