/*
 * Builds the model of a Word main document part and its related parts from an OPC part, and writes
 * them back. The constructor parses the main content, then gets or adds each related part
 * (footnotes, endnotes, styles, numbering and three comment parts) by relationship type. The
 * construction order matters: numbering needs styles, comments need the parsed root, and the style
 * cache needs both styles and numbering. Flush serializes each related part and then the main
 * content into the owning OPC part.
 */
using Lornetec.Docx.Model.Comments;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Notes;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Runners;
using Lornetec.Docx.Model.Styles;
using Lornetec.Opc;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model
{
  public class MainDocumentPart
  {
    /// <summary>
    /// The OPC part the main content is read from and that Flush writes back into.
    /// </summary>
    private readonly OpcPart owner;

    public Content.Document Root { get; }
    public HeaderParts Headers { get; }
    public FooterParts Footers { get; }
    public FootnotesPart Footnotes { get; }
    public EndnotesPart Endnotes { get; }
    public StylesPart StylesPart { get; }
    public NumberingPart NumberingPart { get; }
    public CommentParts Comments { get; }
    public EffectiveStyleCache EffectiveStyleCache { get; }
    public SettingsPart Settings { get; }

    /// <summary>
    /// Built from the owning part; it is used both to parse Root and to serialize it again in
    /// Flush.
    /// </summary>
    internal IModelPartContext Context { get; }

    internal MainDocumentPart(OpcPart part)
    {
      owner = part;
      Context = ModelPartContext.FromOpc(part);

      // A main part that parses to nothing yields an empty Document, so Root is never null.
      Root = (Content.Document?)ContentPartParser.Parse(Context) ?? new Content.Document();
      Headers = new HeaderParts(part);
      Settings = new SettingsPart(part);
      Footers = new FooterParts(part);
      // The partElement is an empty root of the matching schema element, supplied for the case
      // where the related part has to be added.
      Footnotes = new FootnotesPart(
        ModelPackage.GetOrAddRelatedPart(
          part,
          relationshipType: "http://schemas.openxmlformats.org/officeDocument/2006/relationships/footnotes",
          partName: "/word/footnotes.xml",
          contentType: "application/vnd.openxmlformats-officedocument.wordprocessingml.footnotes+xml",
          partElement: new XElement(W.footnotes)
        ).Part);

      Endnotes = new EndnotesPart(
        ModelPackage.GetOrAddRelatedPart(
          part,
          relationshipType: "http://schemas.openxmlformats.org/officeDocument/2006/relationships/endnotes",
          partName: "/word/endnotes.xml",
          contentType: "application/vnd.openxmlformats-officedocument.wordprocessingml.endnotes+xml",
          partElement: new XElement(W.endnotes)
        ).Part);

      StylesPart = new StylesPart(
        ModelPackage.GetOrAddRelatedPart(
          part,
          relationshipType: "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles",
          partName: "/word/styles.xml",
          contentType: "application/vnd.openxmlformats-officedocument.wordprocessingml.styles+xml",
          partElement: new XElement(W.styles)
        ).Part);

      // Numbering is built from its part together with StylesPart, so StylesPart must already be
      // set at this point.
      NumberingPart = NumberingPart.From(ModelPackage.GetOrAddRelatedPart(
        part,
        relationshipType: "http://schemas.openxmlformats.org/officeDocument/2006/relationships/numbering",
        partName: "/word/numbering.xml",
        contentType: "application/vnd.openxmlformats-officedocument.wordprocessingml.numbering+xml",
        partElement: new XElement(W.numbering)
      ).Part, StylesPart);

      // Comments span three related parts plus the parsed Root, so this step has to come after
      // Root is parsed.
      Comments = new CommentParts(
        commentsPart: ModelPackage.GetOrAddRelatedPart(
          part,
          relationshipType: "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments",
          partName: "/word/comments.xml",
          contentType: "application/vnd.openxmlformats-officedocument.wordprocessingml.comments+xml",
          partElement: new XElement(W.comments)).Part,
        commentsIdsPart: ModelPackage.GetOrAddRelatedPart(
          part,
          relationshipType: "http://schemas.microsoft.com/office/2016/09/relationships/commentsIds",
          partName: "/word/commentsIds.xml",
          contentType: "application/vnd.openxmlformats-officedocument.wordprocessingml.commentsIds+xml",
          partElement: new XElement(W16cid.commentsIds)).Part,
        commentsExPart: ModelPackage.GetOrAddRelatedPart(
          part,
          relationshipType: "http://schemas.microsoft.com/office/2011/relationships/commentsExtended",
          partName: "/word/commentsExtended.xml",
          contentType: "application/vnd.openxmlformats-officedocument.wordprocessingml.commentsExtended+xml",
          partElement: new XElement(W15.commentsEx)).Part,
        mainDocumentPart: Root);

      EffectiveStyleCache = new EffectiveStyleCache(StylesPart, NumberingPart);
    }

    internal void Flush()
    {
      Headers.Flush();
      Footers.Flush();
      Footnotes.Flush();
      Endnotes.Flush();
      StylesPart.Flush();
      NumberingPart.Flush();
      Comments.Flush();

      // The related parts are flushed before the main content is serialized from Root and its XML
      // is replaced in the owning part.
      var newMainPart = ContentPartParser.Serialize(Root, Context);

      ModelPackage.ReplaceXml(owner, newMainPart);
    }
  }
}
