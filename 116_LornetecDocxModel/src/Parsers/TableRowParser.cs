/*
 * Turns one w:tr element into a single TableRow. trPr first has any tracked insertion or deletion
 * taken out as the row's Revision, and the remainder becomes the row style. tblPrEx supplies the
 * style exclusion. Every other child goes back to the global parser as the row's cells.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
	internal class TableRowParser : IParser
	{
		private IParser globalParser;
		private readonly ContentRevisionFactory revisionFactory;

		public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
		{
			Assert.That(element.Name == XNames.W.tr, "element.Name == W.tr");
			// The revision must be split off before the style is parsed; otherwise the ins/del
			// element would be read as a row property.
			var (trPr, revision) = ParseTrPrAndRevision(
				element.Element(XNames.W.trPr)
			);
			var style = StylePropertyContainerParser.ParseTableRowProperties(trPr);
			// Parsed directly from the row's tblPrEx child, which may be absent.
			var styleExclusion =
				StylePropertyContainerParser.ParseTablePropertiesExclusion(
					element.Element(XNames.W.tblPrEx)
				);
			// Deferred, so cells are parsed only when the row's contents are enumerated.
			var cells = element.Elements()
				.Where(e => !e.Name.IsAnyOf(XNames.W.trPr, XNames.W.tblPrEx))
				.SelectMany(e => globalParser.Parse(e, part));
			yield return new TableRow(cells)
				{
					Style = style,
					StyleExclusion = styleExclusion,
					Revision = revision
				};
		}

		public TableRowParser(IParser globalParser, ParseState state)
		{
			this.globalParser = globalParser;
			this.revisionFactory = new ContentRevisionFactory(state);
		}

		// A row-level insertion or deletion may be recorded as a <w:ins>/<w:del>
		// child of trPr. It is removed from a copy of trPr and turned into a
		// Revision; the copy is then used as the row's style.
		private (IReadOnlyXElement style, Revision revision) ParseTrPrAndRevision(IReadOnlyXElement trPr)
		{
			if (trPr == null)
				return (null, null);
			// The check comes before cloning, so a trPr without ins/del is returned as is and
			// never copied.
			if (!trPr.Elements().Any(e => e.Name.IsAnyOf(XNames.W.del, XNames.W.ins)))
				return (trPr, null);
			var clone = trPr.Clone();
			// Only the first ins/del is removed. For example, trPr holding cantSplit and ins
			// yields a style with cantSplit and a revision from ins.
			var revEl = clone.Elements().First(e => e.Name.IsAnyOf(XNames.W.del, XNames.W.ins));
			revEl.Remove();
			return (clone, revisionFactory.ParseRevision(revEl));
		}
	}
}
