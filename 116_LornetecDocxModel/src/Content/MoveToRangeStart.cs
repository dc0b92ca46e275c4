using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// moveToRangeStart is described in ECMA-376 2nd Ed Part 4.
/// It formats as follows - 
/// moveToRangeStart (Move Destination Range Start)
/// This element specifies the beginning of a range of contiguous paragraphs containing runs which were previously moved from another portion of the document. Sample formatting shown below.
/// <![CDATA[
/// <w:moveToRangeStart
///   w:id="16"
///   w:date="2019-04-15T04:47:00Z"
///   w:name="move1509181531">
/// </w:moveToRangeStart>]]>
/// </summary>
public class MoveToRangeStart : DocxContent, IBlockContent
{
    /// <summary>
    /// Fields are read-only, so a clone built from the properties matches the original.
    /// </summary>
    private readonly MoveRangeId id;
    private readonly string? author;
    private readonly string? date;
    private readonly string name;

    /// <summary>
    /// Author and date may be null, and the name is required.
    /// </summary>
    public MoveToRangeStart(MoveRangeId id, string? author, string? date, string name)
    {
        this.id = id;
        this.author = author;
        this.date = date;
        this.name = name;
    }

    public MoveRangeId Id => id;

    /// <summary>
    /// Author of the demarcated moved content.
    /// </summary>
    public string? Author => author;

    /// <summary>
    /// When the content was moved, if known.
    /// </summary>
    public string? Date => date;

    /// <summary>
    /// The name of the move operation to which this element belongs.
    /// </summary>
    public string Name => name;

    /// <summary>
    /// Copies every field, including the id that links this start to its end marker.
    /// </summary>
    public override DocxContent Clone() => new MoveToRangeStart(Id, Author, Date, Name);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Attributes are written as id, author, date, name. Author and date are omitted when null, and
        // the id must match the closing moveToRangeEnd.
        yield return new XElement(
            XNames.W.moveToRangeStart,
            new XAttribute(XNames.W.id, Id),
            XNames.W.author.ToAttributeIfNotNull(Author),
            XNames.W.date.ToAttributeIfNotNull(Date),
            new XAttribute(XNames.W.name, Name));
    }
}
