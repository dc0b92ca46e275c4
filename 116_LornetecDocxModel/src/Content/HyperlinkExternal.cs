/*
 * Represents a hyperlink whose target lives in a package relationship, with paragraph content as
 * its children. At write time the relationship is resolved to an r:id on the owning part.
 * Unrevised links are written as w:hyperlink with optional frame, tooltip and history attributes.
 * Revised links are written through AsComplexField as a HYPERLINK field carrying the revision.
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

public class HyperlinkExternal
    : RevisableDocxContentContainer<HyperlinkExternal>,
        IParagraphContent
{
    /// <summary>
    /// May be null; the link is then written with no r:id, and the field form has an empty target.
    /// </summary>
    public ModelRelationship? Relationship { get; }
    public string? TargetFrame { get; }
    public string? ToolTip { get; }
    public bool? History { get; }

    /// <summary>
    /// Copies the relationship (the same instance), target frame, tooltip, history flag and content.
    /// </summary>
    protected HyperlinkExternal(HyperlinkExternal other)
        : this(other.Relationship, other.TargetFrame, other.ToolTip, other.History, other.Content)
    {
    }

    public HyperlinkExternal(
        ModelRelationship? relationship,
        string? targetFrame,
        string? toolTip,
        bool? history,
        IEnumerable<IParagraphContent> content
    )
    {
        Relationship = relationship;
        TargetFrame = targetFrame;
        ToolTip = toolTip;
        History = history;
        Add(content);
    }

    /// <summary>
    /// The target comes from Relationship.TargetText. For example, a null Relationship gives the
    /// instruction  HYPERLINK ""  with empty quotes.
    /// </summary>
    public ComplexField AsComplexField() =>
        new ComplexField(" HYPERLINK \"" + Relationship?.TargetText + "\" ", Content, null, null, null);

    public IEnumerable<IParagraphContent> Content => Elements().Cast<IParagraphContent>();

    public override DocxContent Clone() =>
        new HyperlinkExternal(Relationship, TargetFrame, ToolTip, History, Content)
        {
            Revision = Revision
        };

    /// <summary>
    /// Shares the same Relationship instance with the original and sets no revision on the copy.
    /// </summary>
    public override DocxContentContainer CloneWithoutChildren() =>
        new HyperlinkExternal(Relationship, TargetFrame, ToolTip, History, []);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        XAttribute? referenceId = null;
        if (Relationship is not null)
        {
            // With a part context, the relationship is ensured on that part and the id it returns
            // is used; when part is null, the relationship's own Id is written. This runs before
            // the revision check, so EnsureRelationship is called even when the complex-field path
            // is taken, and that path does not use referenceId.
            var relationshipId = part?.EnsureRelationship(Relationship) ?? Relationship.Id;
            referenceId = new XAttribute(XNames.R.id, relationshipId);
        }

        if (Revision != null)
        {
            return this.AsComplexField().SetRevision(Revision).ToXElement(part);
        }

        // referenceId stays null when there is no relationship, so no r:id attribute is added.
        // TargetFrame and ToolTip are written only when they are not null.
        return new XElement(
                XNames.W.hyperlink,
                referenceId,
                Conversions.ToAttributeIfNotNull(XNames.W.tgtFrame, TargetFrame),
                Conversions.ToAttributeIfNotNull(XNames.W.tooltip, ToolTip),
                Conversions.ToStOnOff(XNames.W.history, History),
                Elements()
                    .SelectMany(e => e.ToXElement(part))
                    .ToArray()
            )
            .ToEnumerable();
    }
}
