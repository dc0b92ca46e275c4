/*
 * Represents a hyperlink to a bookmark in the same document, with paragraph content as its
 * children. Without a revision it is written as w:hyperlink carrying w:anchor, the optional
 * tooltip and history attributes, and the flattened output of its children. With a revision it is
 * first converted by AsComplexField into a HYPERLINK field instruction, the revision is set on
 * that field, and the field's output is returned instead.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using IOPath = System.IO.Path;

namespace Lornetec.Docx.Model.Content;

public class HyperlinkAnchor
    : RevisableDocxContentContainer<HyperlinkAnchor>,
        IParagraphContent
{
    public string? BookmarkName { get; }
    public string? ToolTip { get; }
    public bool? History { get; }

    /// <summary>
    /// Copies the target bookmark, tooltip, history flag and content.
    /// </summary>
    protected HyperlinkAnchor(HyperlinkAnchor other)
        : this(other.BookmarkName, other.ToolTip, other.History, other.Content)
    {
    }

    public HyperlinkAnchor(
        string bookmarkName,
        string? toolTip,
        bool? history,
        IEnumerable<IParagraphContent> content
    )
    {
        BookmarkName = bookmarkName;
        ToolTip = toolTip;
        History = history;
        Add(content);
    }

    /// <summary>
    /// For BookmarkName "intro" the instruction is  HYPERLINK \l "intro"  with the surrounding
    /// spaces kept; the hyperlink's children become the field content.
    /// </summary>
    public ComplexField AsComplexField() =>
        new ComplexField(" HYPERLINK \\l \"" + BookmarkName + "\" ", Content, null, null, null);

    public IEnumerable<IParagraphContent> Content => Elements().Cast<IParagraphContent>();

    /// <summary>
    /// The initializer carries the revision over. CloneWithoutChildren below sets none, so its copy
    /// starts without a revision.
    /// </summary>
    public override DocxContent Clone() =>
        new HyperlinkAnchor(BookmarkName!, ToolTip, History, Content)
        {
            Revision = Revision
        };

    public override DocxContentContainer CloneWithoutChildren() =>
        new HyperlinkAnchor(BookmarkName!, ToolTip, History, []);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // A revised hyperlink is never written as w:hyperlink; the complex field takes the
        // revision, and SetRevision pushes it down to the field's children.
        if (Revision != null)
        {
            return this.AsComplexField().SetRevision(Revision).ToXElement(part);
        }

        // SelectMany flattens each child's sequence of elements. The tooltip attribute is written
        // only when ToolTip is not null.
        return new XElement(
                XNames.W.hyperlink,
                new XAttribute(XNames.W.anchor, BookmarkName),
                Conversions.ToAttributeIfNotNull(XNames.W.tooltip, ToolTip),
                Conversions.ToStOnOff(XNames.W.history, History),
                Elements()
                    .SelectMany(e => e.ToXElement(part))
                    .ToArray()
            )
            .ToEnumerable();
    }
}
