using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Tables;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffTable : DiffElement
    {
         
        private DiffTable(IEnumerable<IDiffElement> children,
                          IReadOnlyXElement leftParent, IReadOnlyXElement rightParent,
                          ChangeType changeType)
            : base(children, leftParent, rightParent, changeType, type: null)
        {
        }

        public static DiffTable From(IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
        {
            return new DiffTable(children: null, leftParent, rightParent, changeType);
        }

        /// <summary>
        /// Not supported, use <see cref="ToXElements" /> instead: the change type decides whether one
        /// element or none is written.
        /// </summary>
        protected override XElement ToXElement(ComparisonState state)
        {
            throw new System.NotSupportedException();
        }

        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            // With table comparison off no delete or insert markup is emitted; the right table is
            // returned as is, or nothing when the table only exists on the left.
            if (!state.Config.CompareTables)
            {
                // NOTE: This is here because Word does not allow delete / insert 
                //       for tables via XML annotations. This results in issues 
                //       during opening the docx file.
                if (ChangeType == ChangeType.Match && LeftParent != null
                  && RightParent != null && AreParentsEqual(LeftParent, RightParent))
                    return MatchParentsEqualExcludingParagraphIndex(LeftParent, RightParent).ToEnumerable();
                // A deleted table yields an empty sequence here, so it simply disappears from the
                // output.
                return RightParent == null 
                    ? Enumerable.Empty<XElement>() 
                    : RightParent.Clone().ToEnumerable();
            }

            switch (ChangeType)
            {
                case ChangeType.Delete:
                    // AssertNotNull states the rule that a delete always has a left table, an
                    // insert a right one, and a match both.
                    return DeleteTable(LeftParent.AssertNotNull(), state).ToEnumerable();
                case ChangeType.Insert:
                    return InsertTable(RightParent.AssertNotNull(), state).ToEnumerable();
                case ChangeType.Match:
                    return CompareTables(LeftParent.AssertNotNull(), RightParent.AssertNotNull(), state);
                default:
                    throw new InvalidCaseException(ChangeType);
            }
        }
        

        internal static XElement DeleteTable(IReadOnlyXElement table,
                                             ComparisonState state)
        {
            return FromElementsThatEnumerate(table,
                                             element => XElementDeleter.Delete(
                                               element,
                                               state.PartContext.LeftPart.AssertNotNull(),
                                               state.PartContext.RevisionPart,
                                               state));
        }

        internal static XElement InsertTable(IReadOnlyXElement table,
                                             ComparisonState state)
        {
            return FromElementsThatEnumerate(
                table,
                element => XElementInserter.Insert(
                  element,
                  state.PartContext.RightPart.AssertNotNull(),
                  state.PartContext.RevisionPart,
                  state));
        }

        private static IEnumerable<XElement> CompareTables(IReadOnlyXElement leftParent,
                                                           IReadOnlyXElement rightParent,
                                                           ComparisonState state)
        {
            // Note that the BipartiteMatcher has no issue comparing the two tables 
            // below. The problem is Word doesn't support SDT rows, leading to 
            // corruption when you open the output file. To work around this we 
            // simply delete the left and insert the right.
            if (SdtRowCheck.HasSdtRows(leftParent) || SdtRowCheck.HasSdtRows(rightParent))
            {
                SdtRowCheck.Report(state);

                // NOTE: Word doesn't support SDT rows in tables, delete left and insert right.
                return TableDeleteAndInsert(leftParent, rightParent, state);
            }

            // Checked before building Table models so identical tables skip cell matching and keep
            // paragraph links to both sources.
            if (AreParentsEqual(leftParent, rightParent))
                return MatchParentsEqualExcludingParagraphIndex(leftParent, rightParent).ToEnumerable();

            var leftPart = state.PartContext.LeftPart.AssertNotNull();
            var rightPart = state.PartContext.RightPart.AssertNotNull();

            var leftTable = Table.From(leftParent, state.XElementCodec, leftPart);
            var rightTable = Table.From(rightParent, state.XElementCodec, rightPart);

            // Table.From returns null for tables it cannot model; those fall back to whole-table
            // delete and insert.
            if (leftTable == null || rightTable == null)
            {
                return TableDeleteAndInsert(leftParent, rightParent, state);
            }

            var compareXml = TableComparer.CompareTables(leftTable, rightTable, state);
            // A null result means the comparer could not align the tables cell by cell.
            if (compareXml != null)
            {
                return compareXml.ToEnumerable();
            }

            return TableDeleteAndInsert(leftParent,
                                        rightParent,
                                        state);
        }

        static bool AreParentsEqual(IReadOnlyXElement left, IReadOnlyXElement right)
        {
            var toRemove = new[]
            {
                XNames.W.bookmarkStart, 
                XNames.W.bookmarkEnd,
                XNames.W.commentRangeStart,
                XNames.W.commentRangeEnd,
                XNames.W.commentReference,
            };

            XElement RemoveTargetElements(IReadOnlyXElement table)
            {
                // Removal happens on a clone so the caller's tables stay untouched; bookmarks and
                // comment markers differ between versions without changing table content.
                var clone = table.Clone();
                clone
                    .Descendants()
                    .Where(d => d.Name.IsAnyOf(toRemove))
                    .ToArray()
                    .Remove();

                return clone;
            }

            return DocxUtils.IsEqualUpToNormalisation(RemoveTargetElements(left), 
                                                      RemoveTargetElements(right));
        }

        /// <summary>
        /// Tracks the paragraphIndex by adding the leftParaIndex and rightParaIndex 
        /// for the paragraphs in left and right tables.
        /// </summary>
        /// <param name="left"> first table. </param>
        /// <param name="right"> second table. </param>
        /// <returns> a copy of the second table. </returns>
        static XElement MatchParentsEqualExcludingParagraphIndex(IReadOnlyXElement left, IReadOnlyXElement right)
        {
            // Despite its name this holds a clone of the right table; the result always follows
            // the right document's content and gains tracking attributes from the left.
            var leftTable = right.Clone();
            var leftParagraphs = left.Descendants(XNames.W.p).ToArray();
            var rightParagraphs = leftTable.Descendants(XNames.W.p).ToArray();

            // Links are paired by position, so with differing paragraph counts no pairing can be
            // trusted and the right copy is returned without index attributes.
            if (leftParagraphs.Length != rightParagraphs.Length)
                return leftTable;

            foreach (var (leftP, rightP) in EnumerableExtensions.Zip(leftParagraphs, rightParagraphs))
            {
                var paragraphId = leftP.Attribute(DR.paragraphIndex)?.Value;
                // An empty string is written when the left paragraph has no index, so the
                // attribute is always present on each paired paragraph.
                rightP.SetAttributeValue(DR.originalParagraphIndex, paragraphId ?? string.Empty);
                var leftParaId = DiffParagraph.SourceParaId(leftP);
                if (leftParaId != null)
                    rightP.SetAttributeValue(DR.leftParaId, leftParaId);
                // Read from the cloned right paragraph, which still carries its own source id
                // because only the left id has been written to it so far.
                var rightParaId = DiffParagraph.SourceParaId(rightP);
                if (rightParaId != null)
                    rightP.SetAttributeValue(DR.rightParaId, rightParaId);
            }
            return leftTable;
        }

        static IEnumerable<XElement> TableDeleteAndInsert(IReadOnlyXElement leftParent, 
                                                          IReadOnlyXElement rightParent,
                                                          ComparisonState state)
        {
            // note - we need a paragraph between the two tables as without this Word deletes the
            // whole table when the user tries to merge the cells back together.
            yield return DeleteTable(leftParent, state);
            // The order matters: deleted table, empty paragraph, inserted table, so the two tables
            // never sit next to each other.
            yield return new XElement(XNames.W.p);
            yield return InsertTable(rightParent, state);
        }

        static XElement FromElementsThatEnumerate(IReadOnlyXElement table, Func<IReadOnlyXElement, IEnumerable<XElement>> enumerateElement)
        {
            var xTable = new XElement(XNames.W.tbl);
            // Table properties, grid and zero weight markup carry no content, so they are copied
            // untouched rather than marked as deleted or inserted.
            var specialTableElements = new HashSet<XName>(new[] { XNames.W.tblPr,
                                                                  XNames.W.tblGrid }.Concat(MarkupClass.ZeroWeightElements));

            // w:tblPr, w:tblGrid and zero weight elements are copied as they are,
            // rows and content controls are enumerated.
            foreach (var e in table.Elements())
            {
                // Any other child of w:tbl throws, so an unrecognised table element stops the
                // comparison instead of being silently dropped.
                object handledElement = e.Name switch
                {
                    _ when e.Name.IsAnyOf(specialTableElements) 
                                         => e, // tblGrid, tblPr
                    _ when e.Name.IsAnyOf(XNames.W.tr, XNames.W.sdt,
                             DR.sdtStart, DR.sdtEnd) => enumerateElement(e),
                    _ => throw new DocxCompareException(
                             $"Unknown table element {e.Name.LocalName}"),
                };

                // XElement.Add flattens an enumerable, so the rows produced by enumerateElement
                // are added one by one.
                xTable.Add(handledElement);
            }

            return xTable;
        }
    }
}
