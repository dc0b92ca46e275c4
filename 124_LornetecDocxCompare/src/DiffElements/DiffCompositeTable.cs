/*
 * Turns one compared pair of composite-table elements into output XML. The result can be several
 * elements because a composite holds more than one table. ToXElements picks a path by change type:
 * a match goes through TableComparer, a deletion emits each left table as deleted, and an
 * insertion emits the single right table as inserted. If either side has rows inside content
 * controls, the match path instead falls back to a full delete followed by an insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Tables;
using Lornetec.Docx.Compare.Tables.Composite;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
	internal sealed class DiffCompositeTable : DiffElement
	{
		/// <summary>
		/// Children are always null here; table contents are read from the parent elements only
		/// when output is produced.
		/// </summary>
		private DiffCompositeTable(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent,
			ChangeType changeType)
			: base(children: null, leftParent: leftParent, rightParent: rightParent, changeType: changeType)
		{
		}

		public static DiffCompositeTable From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent,
			ChangeType changeType)
		{
			return new DiffCompositeTable(leftParent: leftParent, rightParent: rightParent, changeType: changeType);
		}


		/// <summary>
		/// Always throws, since one composite table cannot map to a single element; callers must go
		/// through ToXElements.
		/// </summary>
		protected override XElement ToXElement(ComparisonState state)
		{
			throw new InvalidOperationException("Composite tables yield multiple elements; call ToXElements instead.");
		}

		public override IEnumerable<XElement> ToXElements(ComparisonState state)
		{
			IEnumerable<XElement> result;
			// Each branch asserts only the sides it reads: Match needs both parents, Delete only
			// the left and Insert only the right.
			switch (ChangeType)
			{
				case ChangeType.Match:
					result = CompareTables(leftParent: LeftParent.AssertNotNull(),
						rightParent: RightParent.AssertNotNull(), state: state);
					break;
				case ChangeType.Delete:
					result = DeleteTable(leftParent: LeftParent.AssertNotNull(), state: state);
					break;
				case ChangeType.Insert:
					result = InsertTable(rightParent: RightParent.AssertNotNull(), state: state);
					break;
				default:
					throw new InvalidCaseException(ChangeType);
			}

			return result;
		}


		/// <summary>
		/// Each table in the left composite becomes its own deleted table, in order; Select is
		/// lazy, so DiffTable.DeleteTable runs only when the result is enumerated.
		/// </summary>
		private static IEnumerable<XElement> DeleteTable(IReadOnlyXElement leftParent, ComparisonState state)
		{
			return CompositeTable.From(element: leftParent)
				.Tables.Select(selector: table => DiffTable.DeleteTable(table: table, state: state));
		}

		/// <summary>
		/// Because this is an iterator, the single-table check and its exception happen when the
		/// result is enumerated, not at the call.
		/// </summary>
		private static IEnumerable<XElement> InsertTable(IReadOnlyXElement rightParent, ComparisonState state)
		{
			var tables = CompositeTable.From(element: rightParent).Tables;

			if (tables.Count != 1)
			{
				throw new DocxCompareException(message: $"Expected right composite table to be a single table");
			}

			yield return DiffTable.InsertTable(table: tables.Single(), state: state);
		}


		private static IEnumerable<XElement> CompareTables(IReadOnlyXElement leftParent,
			IReadOnlyXElement rightParent, ComparisonState state)
		{
			Assert.That(predicate: leftParent.Name == DR.compositeTable, message: "leftParent.Name == DR.compositeTable");
			Assert.That(predicate: rightParent.Name == DR.compositeTable,
				message: "rightParent.Name == DR.compositeTable");

			var left = CompositeTable.From(element: leftParent);
			var right = CompositeTable.From(element: rightParent);

			// Content-control rows on either side switch to the flattened path; Report runs at
			// once, while the flattened elements are produced lazily.
			if (SdtRowCheck.HasSdtRows(left) || SdtRowCheck.HasSdtRows(right))
			{
				SdtRowCheck.Report(state: state);
				return CompareFlattenedTables(left: left, right: right, state: state);
			}

			var rightPart = state.PartContext.RightPart.AssertNotNull();

			// The right side must hold exactly one table, so a right composite with two tables
			// throws; the left may hold several, since TableComparer takes the whole left
			// composite.
			if (right.Tables.Count != 1)
			{
				throw new DocxCompareException(message: $"Expected right composite table to be a single table");
			}
			
			// Building the right Table needs the state's codec and the right part from the part
			// context, which must be set by now.
			var rightTable = Table.From(element: right.Tables.Single(), codec: state.XElementCodec,
					part: rightPart)
				.AssertNotNull();

			// The single compared element is wrapped as a one-item sequence to fit ToXElements.
			return TableComparer.CompareTables(left: left, right: rightTable, state: state)
				.ToEnumerable();
		}

		private static IEnumerable<XElement> CompareFlattenedTables(CompositeTable left, CompositeTable right,
			ComparisonState state)
		{
			foreach (var element in DeleteTable(leftParent: left.SourceElement, state: state))
			{
				yield return element;
			}

			// An empty paragraph goes between the deleted and inserted tables so they are not
			// adjacent siblings.
			yield return new XElement(name: XNames.W.p);

			foreach (var element in InsertTable(rightParent: right.SourceElement, state: state))
			{
				yield return element;
			}
		}
	}
}
