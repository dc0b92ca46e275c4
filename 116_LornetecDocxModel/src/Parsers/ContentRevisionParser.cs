using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

/// <summary>
///     Handles parsing elements nested within a revision range.
/// </summary>
internal class ContentRevisionParser : IParser
{
	/// <summary>
	/// The global parser parses each child element, so nested revisions recurse back into this
	/// class.
	/// </summary>
	private IParser globalParser;
	private readonly ContentRevisionFactory contentRevisionFactory;

	public ContentRevisionParser(IParser globalParser, ParseState state) {
		this.globalParser = globalParser;
		// The factory shares the parse state, which MoveFrom and MoveTo revisions read their move
		// range data from.
		this.contentRevisionFactory = new ContentRevisionFactory(state);
	}

	public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part) {
		var revision = this.contentRevisionFactory.ParseRevision(element);

		// Children that are not revision propagators pass through without the revision; ToList
		// evaluates eagerly so the revision is applied exactly once.
		return element.Elements()
			.SelectMany(e => this.globalParser.Parse(e, part))
			.Select(e => e is IRevisionPropagator revisionPropagator ? revisionPropagator.SetRevision(revision) : e)
			.ToList();
	}
}

/// <summary>
///     Parse information about <see cref="Content.Revision"/>s
/// </summary>
internal class ContentRevisionFactory
{
	private readonly ParseState state;
	
	public ContentRevisionFactory(ParseState state) {
		this.state = state;
	}

	/// <summary>
	///     Parse a W.del or W.ins element.
	///     Revision information is stored on those elements.
	/// </summary>
	[return: NotNullIfNotNull(nameof(element))]
	public Content.Revision? ParseRevision(IReadOnlyXElement? element) {
		if (element is null) {
			return null;
		}

		// always required
		var authorString = element.Attribute(XNames.W.author)?.Value ?? "unknown";
		// The date is optional and stays null when the attribute is absent.
		var dateString = element.Attribute(XNames.W.date)?.Value;

		// the name is w:(X)ElementType, where X is the Insert/Delete revision type
		// generic revisions first
		Content.Revision result = element.Name.LocalName switch {
			"del" => new Content.Revision.Delete(authorString, dateString),
			"ins" => new Content.Revision.Insert(authorString, dateString),
			"moveFrom" => new Content.Revision.MoveFrom(authorString, dateString, this.state.MoveRangeData),
			"moveTo" => new Content.Revision.MoveTo(authorString, dateString, this.state.MoveRangeData),
			"cellDel" => new Content.Revision.CellDelete(authorString, dateString),
			"cellIns" => new Content.Revision.CellInsert(authorString, dateString),
			_ => throw new ArgumentNullException(nameof(element)),
		};
		return result;
	}

	/// <summary>
	///     Factory for building a <see cref="Content.Revision"/> based off of the w:cellIns or w:cellDel
	///     attribute that is attached to the tcPr element in tables.
	/// </summary>
	public static Content.Revision? ParseCellRevision(IReadOnlyXAttribute? attr) {
		// Only the values "cellDel" and "cellIns" are accepted; a null attribute yields null, and
		// any other value throws.
		return attr?.Value switch {
			null => null,
			"cellDel" => new Content.Revision.CellDelete("unknown", null),
			"cellIns" => new Content.Revision.CellInsert("unknown", null),
			_ => throw new ArgumentOutOfRangeException(nameof(attr), attr, "Could not convert to revision"),
		};
	}
}
