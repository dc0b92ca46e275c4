using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;


/// <summary>
/// moveFromRangeStart is described in ECMA-376 2nd Ed Part 4.
/// It formats as follows - 
/// moveFromRangeStart (Move-Source Range Container Start)
/// This element specifies the beginning of a range of contiguous paragraphs containing runs which 
/// were previously moved from another portion of the document. Sample formatting is shown below.
/// <![CDATA[
/// <w:moveFromRangeStart
///   w:id="17"
///   w:date="2019-04-15T04:47:00Z" 
///   w:name="move1509181531">
/// </w:moveFromRangeStart>]]>
/// </summary>
public class MoveFromRangeStart : DocxContent, IBlockContent
{
    /// <summary>
    /// All values are fixed at construction, so a Clone that copies them is an exact copy.
    /// </summary>
    private readonly MoveRangeId id;
    private readonly string? author;
    private readonly string? date;
    private readonly string name;

    /// <summary>
    /// Author and date may be null. The name has a non-null type and is always written.
    /// </summary>
    public MoveFromRangeStart(MoveRangeId id, string? author, string? date, string name)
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
    /// Copies every field, so the clone keeps the same id and still pairs with its end marker.
    /// </summary>
    public override DocxContent Clone() => new MoveFromRangeStart(Id, Author, Date, Name);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Attributes are written as id, author, date, name. Author and date are left out when null, and
        // the id must match the closing moveFromRangeEnd.
        yield return new XElement(
            XNames.W.moveFromRangeStart,
            new XAttribute(XNames.W.id, Id),
            XNames.W.author.ToAttributeIfNotNull(Author),
            XNames.W.date.ToAttributeIfNotNull(Date),
            new XAttribute(XNames.W.name, Name));
    }
}
