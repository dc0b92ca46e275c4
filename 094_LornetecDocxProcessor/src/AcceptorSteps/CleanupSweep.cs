/*
 * Accepts tracked revisions in a WordprocessingML element tree: inserted content is kept, deleted
 * content is dropped, and revision bookkeeping is stripped. Run first removes rows and math
 * fractions marked deleted. It then calls FixTableColumnSpan, which uses GroupTableCells to fold
 * cells next to deleted cells into a widened surviving cell. Only after that does it walk every
 * descendant children-first to unwrap, remove or repair elements, and finally it strips the
 * PT.UniqueId and PT.RunIds attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Processor.Utility;
using Lornetec.Xml;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Processor.AcceptorSteps
{
	internal static partial class CleanupSweep
	{
		/// <summary>
		/// Elements that record earlier formatting of a paragraph, run, table, row, cell or
		/// section; the sweep drops them so the current formatting stands.
		/// </summary>
		private static readonly HashSet<XName> PropertyChangeElements = new HashSet<XName>
		{
			XNames.W.pPrChange,
			XNames.W.rPrChange,
			XNames.W.tblPrChange,
			XNames.W.tblGridChange,
			XNames.W.tcPrChange,
			XNames.W.trPrChange,
			XNames.W.tblPrExChange,
			XNames.W.sectPrChange
		};

		/// <summary>
		/// Start and end markers of custom XML and move ranges; the sweep removes them, while the
		/// content between them stays in place.
		/// </summary>
		private static readonly HashSet<XName> RangeMarkerElements = new HashSet<XName>
		{
			XNames.W.customXmlDelRangeStart,
			XNames.W.customXmlDelRangeEnd,
			XNames.W.customXmlInsRangeStart,
			XNames.W.customXmlInsRangeEnd,
			XNames.W.customXmlMoveFromRangeStart,
			XNames.W.customXmlMoveFromRangeEnd,
			XNames.W.customXmlMoveToRangeStart,
			XNames.W.customXmlMoveToRangeEnd,
			XNames.W.moveFromRangeStart,
			XNames.W.moveFromRangeEnd,
			XNames.W.moveToRangeStart,
			XNames.W.moveToRangeEnd
		};

		/// <summary>
		/// Further revision elements that the sweep removes outright, including deleted text and an
		/// inserted-cell marker.
		/// </summary>
		private static readonly HashSet<XName> LeftoverUnwantedElements = new HashSet<XName>
		{
			XNames.W.numberingChange,
			XNames.W.delInstrText,
			XNames.W.delText,
			XNames.W.cellIns,
		};

		/// <summary>
		/// Sort keys for the children of a rebuilt tcPr. Names not listed get 999, so they sort
		/// after all listed ones.
		/// </summary>
		private static readonly Dictionary<XName, int> TrPrPropertyOrder = new Dictionary<XName, int>
		{
			{ XNames.W.cnfStyle, 10 },
			{ XNames.W.tcW, 20 },
			{ XNames.W.gridSpan, 30 },
			{ XNames.W.hMerge, 40 },
			{ XNames.W.vMerge, 50 },
			{ XNames.W.tcBorders, 60 },
			{ XNames.W.shd, 70 },
			{ XNames.W.noWrap, 80 },
			{ XNames.W.tcMar, 90 },
			{ XNames.W.textDirection, 100 },
			{ XNames.W.tcFitText, 110 },
			{ XNames.W.vAlign, 120 },
			{ XNames.W.hideMark, 130 },
			{ XNames.W.headers, 140 }
		};

		/// <summary>
		/// A run of consecutive row children that FixTableColumnSpan treats as one unit: either a
		/// single kept element, or cells to merge or drop.
		/// </summary>
		private class TableCellGroup
		{
			public TableCellGroupType Type;
			public List<XElement> Cells;
			public TableCellGroup() { Cells = new List<XElement>(); }
		}

		internal static void Run(XElement documentElement)
		{
			// A row whose trPr holds w:del is a deleted row, so it is removed whole before any
			// cell-level work.
			documentElement.Descendants(XNames.W.tr)
				.Where(tr => tr.Elements(XNames.W.trPr).Elements(XNames.W.del).Any())
				.Remove();

			documentElement.Descendants(XNames.M.f)
				.Where(f => f.Elements(XNames.M.fPr).Elements(XNames.M.ctrlPr).Elements(XNames.W.del).Any())
				.Remove();

			// Attempt to revert some changes to tables whose abortions are the result of our
			// own code, rather than user decision.
			FixTableColumnSpan(documentElement);

			// Post-order puts children before their parent, so cells are repaired before their row
			// is checked for emptiness, and rows are removed before their table is tested.
			var elementsToExamine = documentElement
				.PostOrderDescendants(null, a => true)
				.BufferOne();

			foreach (var element in elementsToExamine)
			{
				switch (element.Name)
				{
					// Unwrap inserted content
					case var name when name == XNames.W.ins:
						// Moves the inserted children into the ins element's position, which
						// accepts the insertion without losing content.
						element.ReplaceWith(element.Nodes().ToList());
						continue;

					// Remove deleted content
					case var name when name == XNames.W.del:
						element.Remove();
						continue;

					case var name when PropertyChangeElements.Contains(name):
						element.Remove();
						continue;

					case var name when RangeMarkerElements.Contains(name):
						element.Remove();
						continue;

					case var name when LeftoverUnwantedElements.Contains(name):
						element.Remove();
						continue;

					// Map all vMerge="rest" to vMerge="restart"
					case var name when name == XNames.W.cellMerge && element.Parent?.Name == XNames.W.tcPr:
						// A cellMerge with any value other than "rest" or "cont", or with no
						// vMerge attribute, is left unchanged.
						switch (element.Attribute(XNames.W.vMerge)?.Value)
						{
							case "rest":
								element.ReplaceWith(new XElement(XNames.W.vMerge, new XAttribute(XNames.W.val, "restart")));
								continue;
							case "cont":
								element.ReplaceWith(new XElement(XNames.W.vMerge, new XAttribute(XNames.W.val, "continue")));
								continue;

							default:
								continue;
						}

					// Ensure every cell contains at least one paragraph
					case var name when name == XNames.W.tc && !element.Descendants(XNames.W.p).Any():
						element.Add(new XElement(XNames.W.p));
						continue;

					// Remove empty rows
					case var name when name == XNames.W.tr && !element.Descendants(XNames.W.tc).Any():
						element.Remove();
						continue;

					// Remove empty tables
					case var name when name == XNames.W.tbl && !element.Descendants(XNames.W.tr).Any():
						element.Remove();
						continue;

					// Remove empty list numbers
					case var name when name == XNames.W.numPr && !element.HasElements:
						element.Remove();
						continue;

					default:
						continue;
				}
			}

			// Attributes in the PT namespace are removed last, after all element removals are
			// done.
			documentElement
				.Descendants()
				.Attributes()
				.Where(a => a.Name == PT.UniqueId || a.Name == PT.RunIds)
				.Remove();
		}

		private static void FixTableColumnSpan(XElement a)
		{
			foreach (var b in a.Descendants(XNames.W.tc)
				.Select(c => c.Parent)
				.Distinct()
				.ToList()
				)
			{
				// b is a row, so its children include trPr and any other non-cell elements as well
				// as the cells.
				var groups = GroupTableCells(b.Elements().ToList());
				// Rows that have no deleted-content group are left untouched.
				if (groups.Any(g => g.Type == TableCellGroupType.DeletedContent))
				{
					foreach (var g in groups)
					{
						if (g.Type != TableCellGroupType.KeepContent)
						{
							// A group that starts with a deleted cell has no surviving cell before
							// it in the row, so the whole group is removed.
							if (g.Cells[0].IsDeletedCell())
							{
								foreach (var h in g.Cells)
									h.Remove();
							}
							else
							{
								var firstCell = g.Cells[0];
								var existingGridSpan = firstCell.Elements(XNames.W.tcPr).Elements(XNames.W.gridSpan).FirstOrDefault();
								// The first cell absorbs the rest of its group. For example, a
								// cell with gridSpan 2 followed by one deleted cell forms a group
								// of 2, so the new span is 2 + 2 - 1 = 3.
								var newGridSpan = (existingGridSpan != null ? (int)existingGridSpan.Attribute(XNames.W.val) : 1) + g.Cells.Count - 1;

								var tcPr = firstCell.Elements(XNames.W.tcPr).FirstOrDefault();
								var newTcPr = new XElement(XNames.W.tcPr,
									tcPr?.Attributes(),
									new XElement(XNames.W.gridSpan, new XAttribute(XNames.W.val, newGridSpan)),
									tcPr?.Elements().Where(e => e.Name != XNames.W.gridSpan)
								);

								// OrderBy is stable, so children with the same key, including
								// every unlisted name, keep their existing relative order.
								var orderedTcPrChildren = new XElement(XNames.W.tcPr, newTcPr.Elements().OrderBy(e => TrPrPropertyOrder.TryGetValue(e.Name, out var order) ? order : 999));

								if (tcPr != null)
									tcPr.ReplaceWith(orderedTcPrChildren);
								else
									firstCell.AddFirst(orderedTcPrChildren);

								for (int i = 1; i < g.Cells.Count; i++)
									g.Cells[i].Remove();
							}
						}
					}
				}
			}
		}

		private static bool IsDeletedCell(this XElement a)
		{
			return a.Elements(XNames.W.tcPr).Elements(XNames.W.cellDel).Any();
		}

		private static List<TableCellGroup> GroupTableCells(List<XElement> a)
		{
			var groups = new List<TableCellGroup>();

			TableCellGroup currentGroup = null;
			object previousGroupingValue = null;

			foreach (var element in a)
			{
				var nextSiblingCell = element.ElementsAfterSelf(XNames.W.tc).FirstOrDefault();
				// A cell followed by a deleted cell is placed in a deleted-content group so that
				// it can absorb that cell.
				bool isLastCellInRow = nextSiblingCell != null && nextSiblingCell.IsDeletedCell();

				TableCellGroupType isDeletedCell;
				object groupingValue;

				if (element.Name == XNames.W.tc && (isLastCellInRow || element.IsDeletedCell()))
				{
					isDeletedCell = TableCellGroupType.DeletedContent;
					// The key is the nearest non-deleted cell at or before this element. With
					// cells A, deleted B, C: A keys on itself and B keys on A, so [A, B] merge,
					// while C forms a group of its own. If no such cell exists, the key is null.
					groupingValue = Enumerable.Concat(new[] { element }, element.SiblingsBeforeSelfReverseDocumentOrder())
						.FirstOrDefault(x => x.Name == XNames.W.tc && !x.IsDeletedCell());
				}
				else
				{
					isDeletedCell = TableCellGroupType.KeepContent;
					groupingValue = element;
				}

				// object.Equals treats two nulls as equal, so consecutive leading deleted cells
				// fall into one group. Kept elements key on themselves, so each one starts a new
				// group.
				if (currentGroup == null || isDeletedCell != currentGroup.Type || !object.Equals(groupingValue, previousGroupingValue))
				{
					currentGroup = new TableCellGroup { Type = isDeletedCell };
					groups.Add(currentGroup);
					previousGroupingValue = groupingValue;
				}

				currentGroup.Cells.Add(element);
			}

			return groups;
		}
	}
}
