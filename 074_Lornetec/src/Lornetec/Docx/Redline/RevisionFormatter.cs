/*
 * Turns tracked revisions in every content part of a document into visible formatting. It walks
 * each part's tree and sends each element to a type-specific styler, and all the stylers are built
 * from the same settings. Elements are visited in reverse document order, and each one is replaced
 * by whatever its styler returns, so new drawing, picture or object elements are swapped into the
 * tree. After all parts are done, the numbering formatter's stored replacements are cleared.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Common.Settings;
using log4net;

using CellRevisions;
using ComplexFieldRedline;
using DrawingRedline;
using MathRedline;
using NumberingRedline;
using ParagraphRedline;
using RedlineRendering;

namespace Lornetec.Docx.Redline;

/// <summary>
///     Handles the formatting of revisions.
/// </summary>
public class RevisionFormatter
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(RevisionFormatter));

    private readonly StyledRunContentFormatter _styledRunContentFormatter;
    private readonly ParagraphPilcrowRedliner _paragraphPilcrowRedliner;
    private readonly ParagraphNumberingFormatter _paragraphNumberingFormatter;
    private readonly CellHighlighter _cellHighlighter;
    private readonly DrawingRedlineStyler _drawingRedlineStyler;
    private readonly RedlineVisualizer _redlineVisualizer;
    private readonly ComplexFieldRedlineStyler _complexFieldRedlineStyler;
    private readonly MathElementRedlineStyler _mathElementRedlineStyler;

    private readonly DocxModel _document;

    public RevisionFormatter(
        RedlineSettings settings,
        DocxModel document)
    {
        _styledRunContentFormatter = new StyledRunContentFormatter(settings);
        _paragraphPilcrowRedliner = new ParagraphPilcrowRedliner(settings);
        // Only the numbering formatter also receives the document, and it keeps replacement state
        // that FormatGlobalRunElements clears once every part has been formatted.
        _paragraphNumberingFormatter = new ParagraphNumberingFormatter(settings, document);
        _cellHighlighter = new CellHighlighter(settings);
        _drawingRedlineStyler = new DrawingRedlineStyler(settings);
        _redlineVisualizer = new RedlineVisualizer(settings);
        _complexFieldRedlineStyler = new ComplexFieldRedlineStyler(settings);
        _mathElementRedlineStyler = new MathElementRedlineStyler(settings);
        _document = document;
    }

    public void FormatRevisions()
    {
        foreach (var contentContainer in _document.ContentPartRoots)
        {
            FormatDocxContentTree(contentContainer);
        }
        FormatGlobalRunElements();
    }

    private void FormatDocxContentTree(DocxContentContainer contentContainer)
    {
        // The snapshot is needed because the tree changes during the loop. Reversing it visits
        // children before the element that contains them.
        foreach (var docxContent in contentContainer.DescendantsAndSelf().ToList().EnumerateReversed().ToArray())
        {
            // Skips the root container and any element already detached from the tree, since a
            // detached element has no place to put its replacement.
            if (docxContent.Parent is null)
            {
                continue;
            }

            var newContent = FormatDocxContent(docxContent);
            docxContent.ReplaceWith(newContent);
        }
    }

    private void FormatGlobalRunElements()
    {
        _paragraphNumberingFormatter.ClearNumberingReplacements();
    }

    private IDocxContent FormatDocxContent(IDocxContent docxContent)
    {
        // Case order decides the handling. Drawing, PictTextBoxContainer, Pict and WObject come
        // before IStyledRunContent, so any of them that also implements that interface gets its
        // own handling instead of run text styling.
        switch (docxContent)
        {
            case Drawing drawing:
                return _drawingRedlineStyler.ApplyDrawingRedline(drawing);
            case PictTextBoxContainer:
                return docxContent;
            case Pict pict:
                return _redlineVisualizer.ApplyToPict(pict);
            case WObject wObject:
                return _redlineVisualizer.ApplyToWObject(wObject);
            case IStyledRunContent styledRunContent:
                _styledRunContentFormatter.Format(styledRunContent);
                return styledRunContent;
            // A paragraph gets pilcrow marking first and then numbering formatting, and is
            // returned in place.
            case Paragraph paragraph:
                _paragraphPilcrowRedliner.ApplyParagraphPilcrow(paragraph);
                _paragraphNumberingFormatter.FormatParagraphNumbering(paragraph);
                return paragraph;
            case TableCell tableCell:
                _cellHighlighter.HighlightCell(tableCell);
                return tableCell;
            case ComplexField complexField:
                _complexFieldRedlineStyler.ApplyComplexFieldRedline(complexField);
                return complexField;
            // Math elements are styled in place, and the break leads to the final return of the
            // same element.
            case StyledMathElement mathElement:
                _mathElementRedlineStyler.ApplyMathRedline(mathElement);
                break;
            case Table:
            case TableRow:
            case Body:
                return docxContent;
            case HyperlinkAnchor:
            case HyperlinkExternal:
                return docxContent;
            case BookmarkStart:
            case BookmarkEnd:
            case CommentRangeStart:
            case CommentRangeEnd:
            case MoveFromRangeStart:
            case MoveFromRangeEnd:
            case AlternateContent:
            case AlternateContentChoice:
            case AlternateContentFallback:
            case UnhandledParagraphContent:
            case UnhandledBlockContent:
                // Just ignore things we don't need to worry about for redline.
                return docxContent;
        }

        // Types not listed above are also returned unchanged.
        return docxContent;
    }
}
