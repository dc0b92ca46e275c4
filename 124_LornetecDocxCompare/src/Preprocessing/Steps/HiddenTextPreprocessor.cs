/*
 * Hides or strips runs whose effective formatting makes them invisible, so the comparison either
 * sees hidden text as marked units or ignores it. Preprocess does work only when some content or
 * styles part holds a vanish or hidden element. It then wraps or removes hidden runs, drops table
 * rows made only of empty hidden paragraphs and, in removal mode, strips vanish from the styles.
 * Postprocess unwraps the dr wrappers after comparison and tags the runs they held.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
	/// <summary>
	/// This processing step wraps runs marked as hidden in the docx XML with a dr:hiddenText element,
	/// or removes them when hidden text is not compared.
	/// </summary>
	internal class HiddenTextPreprocessor : IProcessingStep
	{
		/// <summary>
		/// Read once at construction; true selects wrapping in dr:hiddenText, false selects
		/// removal.
		/// </summary>
		private readonly bool m_CompareHiddenText;

		public HiddenTextPreprocessor(PreprocessingContext context)
		{
			m_CompareHiddenText = context.DocxCompareConfig.CompareHiddenText;
		}

		public void Preprocess(DocxDocument document)
		{
			// Only the element names count, not their values, so a part holding only vanish
			// val="0" still triggers the full pass.
			if (DocumentContainsNoVanishProperties(document))
			{
				return;
			}

			WrapOrRemoveVanishContent(document);

			// This runs after the run pass, so in removal mode cells emptied there can make a row
			// removable.
			RemoveEmptyHiddenTableRows(document);

			// if we aren't comparing hidden text then remove vanish properties from the styles
			// so that XML diff doesn't catch their changes, otherwise leave them in so XML diff can compare changes to styles
			if (!m_CompareHiddenText)
			{
				RemoveVanishFromStyles(document);
			}
		}

		public void Postprocess(DocxDocument document)
		{
			var hiddenXmlWrapperElements =
				from xmlPart in document.ContentParts
				let root = xmlPart.XRoot.AssertNotNull()
				select root.Descendants(DR.hiddenText, DR.hiddenParagraph);

			// ToArray collects all wrappers first, because replacing them while the lazy query
			// walks the same tree would change what it enumerates.
			foreach (var hiddenElement in hiddenXmlWrapperElements.SelectMany(r => r).ToArray())
			{
				// Remove non-core elements in content for redlining
				var children = hiddenElement.Elements().ToList();
				// The children are detached and then inserted where the wrapper stood, so the
				// content moves up one level.
				children.Remove();
				hiddenElement.ReplaceWith(children.ToArray());

				//Lornetec schema attribute added to trigger change bar highlights in clients
				children.DescendantsAndSelf(W.r).ForEach(r => r.GetOrCreateAttribute(DR.hiddenText));
			}
		}

		/// <summary>
		/// Returns true if no content or styles part contains a vanish or hidden property
		/// </summary>
		private static bool DocumentContainsNoVanishProperties(IReadOnlyDocxDocument document)
		{
			var props = new[] { W.vanish, W.hidden };

			// The styles part may be absent; the null check drops it before its root is read.
			return !document.ContentParts
				.Append(document.MainDocxPart.StylesPart)
				.Where(part => part?.XRoot is not null)
				.SelectMany(part => part.AssertNotNull().XRoot
					.Descendants()
					.Where(d => d.Name.IsAnyOf(props))).Any();
		}

		private void WrapOrRemoveVanishContent(DocxDocument document)
		{
			var effectiveStyleDefinitionsCache = document.MainDocxPart.EffectiveStyleDefinitionsCache;

			// The run's vanish is resolved through the style cache rather than read from its own
			// rPr. The query is lazy and is evaluated inside RemoveOrWrapRunsInHiddenTextElements
			// while that method edits the tree.
			var runs = document.ContentParts
				.SelectMany(p => p.XRoot.AssertNotNull().Descendants(W.r))
				.Where(r =>
				{
					var rPr = effectiveStyleDefinitionsCache.GetEffectiveRunProperties(r);
					return rPr.GetValueOrDefault<Vanish>()?.IsActive == true;
				});

			RemoveOrWrapRunsInHiddenTextElements(document, runs);

			if (m_CompareHiddenText)
			{
				return;
			}

			RemoveEmptyHiddenParagraphs(document);
		}

		private static void RemoveEmptyHiddenTableRows(DocxDocument document)
		{
			var trPrElements = document.ContentParts
				.SelectMany(part =>
				{
					var root = part.XRoot.AssertNotNull();
					return root.Descendants(W.hidden);
				})
				.ToArray();

			foreach (var trPr in trPrElements)
			{
				var tr = trPr.Parent;
				var vanish = trPr;

				// Skips w:hidden elements that are not inside w:trPr, and those whose on/off value
				// is false.
				if (tr.Name != W.trPr || !Conversions.CtOnOffToBool(vanish)) continue;

				var table = tr.Parent.AssertNotNull();
				Assert.That(table.Name == W.tr, "tr.Name == W.tr");

				var tbl = table.Parent.AssertNotNull();
				Assert.That(tbl.Name == W.tbl, "table.Name == W.tbl");

				var shallRemoveTr = CheckIfTableRowShouldBeRemoved(document, table);
				if (shallRemoveTr)
					table.Remove();

				// This check follows every hidden row, so a table whose rows were all hidden and
				// empty is removed together with its last row.
				if (!tbl.Elements(W.tr).Any())
					tbl.Remove();
			}
		}

		private static void RemoveEmptyHiddenParagraphs(DocxDocument document)
		{
			var paragraphs = document.ContentParts.SelectMany(p =>
			{
				var root = p.XRoot.AssertNotNull();
				return root.Descendants(W.p);
			}).ToArray();

			foreach (var paragraph in paragraphs)
			{
				var pPr = paragraph.Element(W.pPr);
				if (pPr is null)
					continue;

				// Reads the effective properties of the paragraph mark, not those of its runs.
				var vanish = document.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveRunProperties(pPr).GetValueOrDefault<Vanish>();
				if (vanish is null || vanish.IsActive == false)
					continue;

				var shallRemoveParagraph = CheckIfConditionsMetToRemoveHiddenEmptyParagraph(document, paragraph);

				// A table cell must keep at least one paragraph, so a cell's only paragraph is
				// never removed.
				if (shallRemoveParagraph && !IsOnlyParagraphInTableCell(paragraph))
				{
					paragraph.Remove();
				}
				else
				{
					// Restore vanish on the end of the paragraph so that parity with Word is maintained.
					var vanishElement = new XElement(W.vanish, new XAttribute(W.val, "1"));

					pPr.GetOrCreateElementInWmlOrder(W.rPr, W.CT_PPr)
						.InsertOrReplaceInWmlOrder(vanishElement, W.CT_ParaRPr);
				}
			}
		}

		private static void RemoveVanishFromStyles(DocxDocument document)
		{
			var stylesPart = document.MainDocxPart.StylesPart;
			if (stylesPart is null) return;

			// A clone is edited and then swapped in through AddOrReplaceStylePart.
			var styleRoot = stylesPart.XRoot.Clone();
			styleRoot.Descendants(W.vanish).Remove();

			document.MainDocxPart.AddOrReplaceStylePart(styleRoot);
		}

		private void RemoveOrWrapRunsInHiddenTextElements(DocxDocument document, IEnumerable<XElement> runs)
		{
			// A hidden run inside a dr:complexField is replaced by that field, and Distinct merges
			// repeats; for example, three hidden runs in one field give a single wrapper.
			var parents = runs
				.Select(GetEnclosingComplexFieldOrSelf)
				.Distinct();

			if (m_CompareHiddenText)
			{
				// Elements already directly inside dr:hiddenText are skipped, so nothing is
				// wrapped twice.
				using var runsEnumerator = parents.Where(r => r.Parent.Name != DR.hiddenText)
					.BufferOne()
					.GetEnumerator();
				while (runsEnumerator.MoveNext())
				{
					var grouping = runsEnumerator.Current;
					grouping.ReplaceWith(() => new XElement(DR.hiddenText, grouping));
				}
			}
			else
			{
				var positionedParents = from r in parents
																group r by r.Parent;
				// ToList forces the lazy run query to finish before any removal changes the tree
				// it reads.
				var positionedParentsList = positionedParents.ToList();

				foreach (var groupIterator in positionedParentsList)
				{
					// Removes every run or field in the group from their shared parent, then tests
					// whether the enclosing paragraph is left with only its pPr.
					groupIterator.Remove();
					var paragraph = groupIterator.Key?.AncestorsAndSelf(W.p).FirstOrDefault();
					if (paragraph is not null && CheckIfConditionsMetToRemoveHiddenEmptyParagraph(document, paragraph) && !IsOnlyParagraphInTableCell(paragraph))
					{
						paragraph.Remove();
					}
				}
			}
		}

		private static bool CheckIfConditionsMetToRemoveHiddenEmptyParagraph(DocxDocument document, XElement paragraph)
		{
			if (paragraph.Elements().Any(e => e.Name != W.pPr))
				return false;

			// A nonzero numId keeps the paragraph, since it still shows a number; numId 0 counts
			// as no numbering.
			if (NumberingUtils.TryGetNumbering(ParagraphProperties.From(paragraph.Element(W.pPr)),
				document, out var numId, out var _) && numId.ToInt(0) != 0)
				return false;

			return true;
		}

		private static bool CheckIfTableRowShouldBeRemoved(DocxDocument document, XElement tableRow)
		{
			// All is true on an empty sequence, so a row whose cells hold only tcPr is removed as
			// well.
			return tableRow.Descendants(W.tc).SelectMany(tc => tc.Elements())
				.Where(e => e.Name != W.tcPr)
				.All(p => p.Name == W.p && IsVanishParagraph(p) && CheckIfConditionsMetToRemoveHiddenEmptyParagraph(document, p));
		}

		private static bool IsVanishParagraph(XElement pElement)
		{
			// Only the paragraph's own pPr/rPr/vanish is read; vanish coming from styles is
			// ignored here.
			var vanishElement = pElement.Element(W.pPr)?.Element(W.rPr)?.Element(W.vanish);
			return vanishElement != null && Conversions.CtOnOffToBool(vanishElement);
		}

		private static bool IsOnlyParagraphInTableCell(XElement paragraph)
		{
			var parent = paragraph.Parent;
			// Skip(1).Any() is true for two or more paragraphs, so a cell with one w:p, or none,
			// counts as only.
			return parent is not null && parent.Name == W.tc && !parent.Elements(W.p).Skip(1).Any();
		}

		private static XElement GetEnclosingComplexFieldOrSelf(XElement run)
		{
			// The grandparent is tested before the great-grandparent, which covers runs one or two
			// levels below a field; otherwise the run itself is returned.
			return new[] { run.Parent?.Parent, run.Parent?.Parent?.Parent }
				.FirstOrDefault(p => Equals(p?.Name, DR.complexField)) ?? run;
		}
	}
}
