/*
 * Turns one w:tbl element into a single Table. Table properties and the grid come from their own
 * child elements. Every other child is passed back to the shared global parser, and whatever it
 * yields becomes the table's rows.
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
	internal class TableParser : IParser
	{
		private IParser globalParser;

		public TableParser(IParser globalParser)
		{
			this.globalParser = globalParser;
		}
		/// <summary>
		/// Parse is an iterator, so nothing here runs, not even the name check, until the caller
		/// enumerates the result.
		/// </summary>
		public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
		{
			Assert.That(element.Name == XNames.W.tbl, "element.Name == W.tbl");
			var style = StylePropertyContainerParser.ParseTableProperties(
				element.Element(XNames.W.tblPr)
			);
			var tableGrid = StylePropertyContainerParser.ParseTableGrid(
				element.Element(XNames.W.tblGrid)
			);
			// SelectMany is deferred, so rows are parsed only when the sequence handed to Table is
			// enumerated.
			var rows = element.Elements()
				.Where(e => !e.Name.IsAnyOf(XNames.W.tblPr, XNames.W.tblGrid))
				.SelectMany(e => globalParser.Parse(e, part));
			yield return new Table(rows, tableGrid)
				{
					Style = style
				};
		}
	}
}
