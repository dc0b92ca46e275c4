using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Shades the partner's spans: the comparison-highlight fill for the whole-document view, the review-highlight fill for the original view.
/// </summary>
internal static class SpanShader
{
	/// <param name="fill">The fill of a span; <see langword="null"/> leaves the span unshaded.</param>
	/// <param name="paragraphFills">A fill for a whole paragraph, by paragraph id.</param>
	/// <param name="cellFills">A fill for the table cell holding a paragraph, by paragraph id.</param>
	public static void Shade(
		string sourcePath,
		IEnumerable<ProjectedSpan> spans,
		Func<ProjectedSpan, string?> fill,
		string outputPath,
		IReadOnlyDictionary<string, string>? paragraphFills = null,
		IReadOnlyDictionary<string, string>? cellFills = null)
	{
		paragraphFills ??= new Dictionary<string, string>();
		cellFills ??= new Dictionary<string, string>();
		// Empty or inverted spans are dropped here, so later loops never see End <= Start.
		var byParagraph = spans.Where(s => s.End > s.Start).GroupBy(s => s.ParaId).ToDictionary(g => g.Key, g => g.ToArray());
		using var document = DocxDocument.Open(sourcePath);
		foreach (var part in document.ContentParts)
		{
			if (part.XRoot is null) continue;
			// Snapshot the paragraphs: shading replaces runs while the tree is being walked.
			foreach (var paragraph in ParagraphAtoms.RenderedParagraphs(part.XRoot).ToArray())
			{
				var paraId = paragraph.Attribute(XNames.W14.paraId)?.Value;
				if (paraId is null) continue;
				// A paragraph can receive a mark fill, a cell fill and span shading at once; they
				// are applied independently.
				if (paragraphFills.TryGetValue(paraId, out var mark)) ShadeParagraphMark(paragraph, mark);
				if (cellFills.TryGetValue(paraId, out var cell)) CellShader.Shade(paragraph, cell);
				if (byParagraph.TryGetValue(paraId, out var atomSpans)) ShadeBody(paragraph, part, atomSpans, fill);
			}
		}
		document.SaveAs(outputPath);
	}

	/// <summary>Shades the whole paragraph, <c>w:pPr/w:shd</c>, in CT_PPr's order.</summary>
	private static void ShadeParagraphMark(XElement paragraph, string fill)
	{
		var properties = paragraph.Element(XNames.W.pPr);
		if (properties is null)
		{
			properties = new XElement(XNames.W.pPr);
			paragraph.AddFirst(properties);
		}
		properties.InsertOrReplaceInWmlOrder(Shading(fill), XNames.W.CT_PPr);
	}

	private static void ShadeBody(XElement paragraph, DocxPart part, IEnumerable<ProjectedSpan> spans, Func<ProjectedSpan, string?> fill)
	{
		var atoms = ParagraphAtoms.Read(paragraph);
		// One slot per atom; null means unshaded. Where spans overlap, the later span wins its
		// atoms.
		var shade = new string?[atoms.Count];
		foreach (var span in spans)
		{
			var color = fill(span);
			// Spans reaching past the paragraph's atoms are clipped, for example End 12 over 10
			// atoms shades 0..9.
			for (var i = span.Start; i < Math.Min(span.End, atoms.Count); i++)
			{
				shade[i] = color;
			}
		}
		// A shaded object-replacement atom shades the object element itself, which no run's partitioning reaches. See `ObjectShader`.
		for (var i = 0; i < atoms.Count; i++)
		{
			if (shade[i] is { } color && atoms[i].Value == '\uFFFC')
			{
				ObjectShader.Shade(atoms[i].Source, part, color);
			}
		}
		// Only runs holding at least one shaded atom are rewritten; others keep their original
		// structure.
		var runs = atoms.Select((atom, i) => (atom, fill: shade[i]))
			.Where(x => x.fill is not null)
			.Select(x => x.atom.Source.AncestorsAndSelf(XNames.W.r).FirstOrDefault())
			.OfType<XElement>()
			.Distinct()
			.ToArray();
		var fillBySource = atoms.Select((atom, i) => (atom, fill: shade[i]))
			.ToLookup(x => x.atom.Source, x => (Offset: x.atom.Offset, Fill: x.fill));
		foreach (var element in runs)
		{
			ShadeElement(element, fillBySource);
		}
	}

	private static void ShadeElement(XElement element, ILookup<XElement, (int Offset, string? Fill)> fillBySource)
	{
		var properties = element.Element(XNames.W.rPr);
		var pieces = new List<(string? fill, List<XElement> content)>();
		IEnumerable<XElement> content;
		foreach (var child in element.Elements().Where(e => e.Name != XNames.W.rPr).ToArray())
		{
			// Atoms are ordered by offset so that fill i lines up with character i of the text.
			var fills = fillBySource[child].OrderBy(x => x.Offset).ToArray();
			if (fills.Length == 0)
			{
				// Content without atoms of its own stays with the piece before it.
				PushFill(pieces.Count != 0 ? pieces[^1].fill : null, child);
			}
			else if (child.Name != XNames.W.t && child.Name != XNames.W.delText)
			{
				PushFill(fills[0].Fill, child);
			}
			else
			{
				// Character by character: the parser aligns one atom per source character, so a span's partition is per character.
				var text = child.Value;
				var start = 0;
				// Runs of equal fills become slices, for example fills A,A,B over "xyz" give "xy"
				// with A and "z" with B.
				for (var i = 1; i <= fills.Length; i++)
				{
					if (i >= fills.Length || fills[i].Fill != fills[start].Fill)
					{
						var slice = text.Substring(start, i - start);
						// Whitespace is preserved on each slice so that boundary spaces survive
						// the split.
						PushFill(fills[start].Fill, new XElement(child.Name, XNames.XML.PreserveWhitespaceAttr(slice), slice));
						start = i;
					}
				}
			}
		}
		// The old content is removed before the original run is replaced by one run per piece.
		foreach (var piece in element.Elements().Where(e => e.Name != XNames.W.rPr).ToArray()) piece.Remove();
		// Each piece keeps the run's attributes and its own copy of the run properties.
		content = pieces.Select(piece => new XElement(XNames.W.r, element.Attributes(), Shaded(properties, piece.fill), piece.content.ToArray()));
		element.ReplaceWith(content.ToArray());

		void PushFill(string? fill, XElement content)
		{
			// Neighbouring content with the same fill merges into one piece, so no needless run
			// splits appear.
			if (pieces.Count > 0 && pieces[^1].fill == fill)
			{
				pieces[^1].content.Add(content);
				return;
			}
			pieces.Add((fill, [content]));
		}
	}

	private static XElement Shading(string fill) =>
		new(XNames.W.shd, new XAttribute(XNames.W.val, "clear"), new XAttribute(XNames.W.color, "auto"), new XAttribute(XNames.W.fill, fill));

	private static XElement? Shaded(XElement? properties, string? fill)
	{
		if (fill is null)
		{
			// An unshaded piece keeps a copy of the original properties, or none if the run had
			// none.
			return properties?.Clone();
		}
		// The fill replaces the run's highlight and any shading, and is inserted in CT_RPr's order.
		var result = properties?.Clone() ?? new XElement(XNames.W.rPr);
		// Highlight is removed because it would paint over the shading fill.
		result.Element(XNames.W.highlight)?.Remove();
		result.InsertOrReplaceInWmlOrder(Shading(fill), XNames.W.CT_RPr);
		return result;
	}
}
