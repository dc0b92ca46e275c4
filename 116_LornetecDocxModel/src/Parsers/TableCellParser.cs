using System;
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
	internal class TableCellParser : IParser
	{
		private IParser globalParser;
		private readonly ContentRevisionFactory revisionFactory;

		public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
		{
			// Cell properties are split into style and revision before the style is parsed, so a
			// revision element never reaches the style parser.
			Assert.That(element.Name == XNames.W.tc, "element.Name == W.tc");
			var (tcPr, revision) = ParseTcPrAndCellRevision(
				element.Element(XNames.W.tcPr)
			);
			var style = StylePropertyContainerParser.ParseTableCellProperties(tcPr);
			// Every child other than tcPr is block content handed to the global parser; a cell
			// with no blocks yields a cell with an empty block sequence.
			var blocks = element.Elements()
				.Where(e => e.Name != XNames.W.tcPr)
				.SelectMany(e => globalParser.Parse(e, part));
			yield return new TableCell(blocks)
				{
					Style = style,
					Revision = revision
				};
		}

		public TableCellParser(IParser globalParser, ParseState state)
		{
			this.globalParser = globalParser;
			this.revisionFactory = new ContentRevisionFactory(state);
		}

		// A cell's tracked revision is stored either as a cellRevision attribute
		// on tcPr or as a revision child element of tcPr. In the element form the
		// element is removed from a copy of tcPr, which is then used as the
		// cell's style. Returns the properties to expose as Style, along with the
		// decoded revision.
		private (IReadOnlyXElement style, Revision revision) ParseTcPrAndCellRevision(IReadOnlyXElement tcPr)
		{
			if (tcPr == null)
				return (null, null);
			// The attribute form takes precedence: when it is present, tcPr is returned unchanged
			// even if a revision child element also exists.
			var cellRevision = tcPr.Attribute(DR.cellRevision);
			if (cellRevision != null)
				return (tcPr, ContentRevisionFactory.ParseCellRevision(cellRevision));
			if (!tcPr.Elements().Any(e => e.Name.IsAnyOf(MarkupClass.CellRevisionElements)))
				return (tcPr, null);
			// Cloning keeps the source tree intact; only the first revision element is removed, so
			// any further ones stay in the style copy.
			var clone = tcPr.Clone();
			var revEl = clone.Elements().First(e => e.Name.IsAnyOf(MarkupClass.CellRevisionElements));
			revEl.Remove();
			return (clone, revisionFactory.ParseRevision(revEl));
		}
	}
}
