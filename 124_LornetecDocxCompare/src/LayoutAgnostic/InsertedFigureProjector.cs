/*
 * Builds a new inserted paragraph from a host paragraph unit and places it beside an anchor
 * paragraph. BuildFigureParagraph walks the host's atoms in order and buffers the non-figure atoms
 * as inserted content. Each time a figure embed takes the next source drawing, the buffer is
 * flushed first, so text keeps its place before and after each figure. Each drawing is imported
 * through MediaImporter and wrapped as content runs.
 */
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Materializes a whole-paragraph figure insertion in outer order: inserted runs, figure, inserted runs.
/// </summary>
internal sealed class InsertedFigureProjector
{
	private readonly RevisionMarkupFactory _markup;
	private readonly MediaImporter _media;
	private readonly ParagraphStyleSourceMap _styleSources;
	private readonly bool _structureFromPdf;


	public InsertedFigureProjector(
		RevisionMarkupFactory markup,
		MediaImporter media,
		ParagraphStyleSourceMap styleSources,
		bool structureFromPdf)
	{
		_markup = markup;
		_media = media;
		_styleSources = styleSources;
		_structureFromPdf = structureFromPdf;
	}


	public XElement InsertFigure(
		ParagraphUnit host,
		IReadOnlyList<XElement> sourceFigureDrawings,
		XElement? previousParagraph,
		XElement? nextParagraph)
	{
		var figure = BuildFigureParagraph(host, sourceFigureDrawings);

		// The previous paragraph wins when both anchors exist, and
		// SectionBreakRelocator.MoveBreakPast is called only on this path, once the figure is
		// already its sibling.
		if (previousParagraph is not null)
		{
			previousParagraph.AddAfterSelf(figure);
			SectionBreakRelocator.MoveBreakPast(previousParagraph, figure);
		}
		else if (nextParagraph is not null)
			nextParagraph.AddBeforeSelf(figure);
		else
			throw new DocxCompareException("Cannot project inserted figure without an anchor.");

		return figure;
	}


	private XElement BuildFigureParagraph(ParagraphUnit host, IReadOnlyList<XElement> drawings)
	{
		var paragraph = new XElement(XNames.W.p);
		SourceParagraphIds.CopyFrom(host, paragraph);

		var styleSource = _styleSources.GetStyleSource(host);
		var paragraphProperties = _styleSources.GetInsertedParagraphProperties(
			host,
			styleSource,
			_structureFromPdf,
			preserveParagraphSpacing: true);
		if (paragraphProperties is not null)
			paragraph.Add(paragraphProperties);

		var fontSource = ParagraphStyleSourceMap.GetFontRunProperties(styleSource);
		// Drawings are used in order, one per figure embed atom; once the queue is empty, any
		// further figure embeds fall through to pending inserted content.
		var queue = new Queue<XElement>(drawings);
		var pendingContent = new List<ParagraphAtom>();

		foreach (var atom in host.Atoms)
		{
			if (IsFigureEmbed(atom) && queue.Count > 0)
			{
				// Flushing first puts the atoms seen so far ahead of the figure: atoms text A,
				// figure, text B give inserted A, the figure run, then inserted B.
				Flush();
				var importedFigure = _media.ImportContentSubtree(queue.Dequeue());
				MarkContentParagraphs(importedFigure);
				paragraph.Add(_markup.WrapContentRuns(new[]
				{
					new XElement(XNames.W.r, importedFigure),
				}));
			}
			else
				pendingContent.Add(atom);
		}

		// Emits the atoms after the last figure; if no atom took a drawing, the whole host becomes
		// one inserted-content batch.
		Flush();

		return paragraph;

		void Flush()
		{
			if (pendingContent.Count == 0)
				return;

			foreach (var content in _markup.BuildInsertedContent(
				pendingContent,
				fontSource))
				paragraph.Add(content);

			pendingContent.Clear();
		}
	}


	/// <summary>
	/// A figure embed is one whose markup contains a text box body (w:txbxContent); other embeds
	/// stay ordinary inserted content.
	/// </summary>
	private static bool IsFigureEmbed(ParagraphAtom atom)
		=> atom is EmbedAtom embed &&
		   embed.Embed.Descendants(XNames.W.txbxContent).Any();


	/// <summary>
	/// Marks each paragraph nested inside the imported figure, such as those in its text box, in
	/// place.
	/// </summary>
	private void MarkContentParagraphs(XElement content)
	{
		foreach (var paragraph in content.Descendants(XNames.W.p))
			_markup.MarkParagraphContentInPlace(paragraph);
	}
}
