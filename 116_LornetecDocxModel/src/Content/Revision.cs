/*
 * Represents tracked-change revisions as a closed set of nested record kinds that share an author
 * and a date, and turns any of them into its revision element. ToXElement picks the element name
 * from the runtime record type. It then builds the element from the attributes that Attributes
 * returns, followed by the given child content. Attributes always writes an id and an author, then
 * the date.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Parsers;
using static Lornetec.Docx.Schema.XNames.W;
using XName = Lornetec.Xml.XName;
using XElement = Lornetec.Xml.XElement;
using XAttribute = Lornetec.Xml.XAttribute;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using static Lornetec.Xml.XName;

namespace Lornetec.Docx.Model.Content;

public abstract record Revision
{
    protected Revision(string Author, string Date)
    {
        this.Author = Author;
        this.Date = Date;
    }

    public string Author { get; init; }
    public string Date { get; init; }

    public void Deconstruct(out string Author, out string Date)
    {
        Author = this.Author;
        Date = this.Date;
    }

    /// <summary>
    /// Produces an empty revision element with a freshly generated id.
    /// </summary>
    public XElement ToXElement()
        => ToXElement(Enumerable.Empty<XElement>());

    public XElement ToXElement(
        IEnumerable<XElement> content, 
        Guid? id = null)
    {
        // The match is on the runtime type, so any Revision subtype not listed here throws
        // ArgumentOutOfRangeException carrying the type's name.
        var xName = this switch
        {
            Delete => del,
            Insert => ins,
            MoveFrom => moveFrom,
            MoveTo => moveTo,
            CellDelete => cellDel,
            CellInsert => cellIns,
            ParagraphPropertiesChange => pPrChange,
            RunPropertiesChange => rPrChange,
            SectionPropertiesChange => sectPrChange,
            TablePropertiesChange => tblPrChange,
            TableRowPropertiesChange => trPrChange,
            TablePropertiesExclusionChange => tblPrExChange,
            TableCellPropertiesChange => tcPrChange,
            _ => throw new ArgumentOutOfRangeException(GetType().Name)
        };

        // The content sequence is enumerated once, here, into an array of children placed after
        // the attributes.
        return new(xName, 
            Attributes(id),
            content.ToArray());
    }

    public IReadOnlyCollection<XAttribute> Attributes(
        Guid? id = null)
    {
        var attributes = new List<XAttribute>();

        // With no id passed, each call creates a new Guid, so two calls for the same revision give
        // different ids; pass id to keep it stable across calls.
        attributes.Add(new(Lornetec.Docx.Schema.XNames.W.id, id ?? Guid.NewGuid()));
        attributes.Add(new(author, Author));
        // Unlike id and author, the date is routed through ToAttributeIfNotNull rather than built
        // directly.
        attributes.Add(date.ToAttributeIfNotNull(Date));
        
        return attributes;
    }

    public record Delete(string Author, string Date) : Revision(Author, Date);
    public record Insert(string Author, string Date) : Revision(Author, Date);
    /// <summary>
    /// MoveFrom and MoveTo also carry RangeData, but ToXElement and Attributes never write it; only
    /// id, Author and Date reach the attributes.
    /// </summary>
    public record MoveFrom(string Author, string Date, MoveRangeData RangeData) : Revision(Author, Date);
    public record MoveTo(string Author, string Date, MoveRangeData RangeData) : Revision(Author, Date);
    public record CellDelete(string Author, string Date) : Revision(Author, Date);
    public record CellInsert(string Author, string Date) : Revision(Author, Date);
    public record ParagraphPropertiesChange(string Author, string Date) : Revision(Author, Date);
    public record RunPropertiesChange(string Author, string Date) : Revision(Author, Date);
    public record SectionPropertiesChange(string Author, string Date) : Revision(Author, Date);
    public record TablePropertiesChange(string Author, string Date) : Revision(Author, Date);
    public record TableRowPropertiesChange(string Author, string Date) : Revision(Author, Date);
    public record TablePropertiesExclusionChange(string Author, string Date) : Revision(Author, Date);
    public record TableCellPropertiesChange(string Author, string Date) : Revision(Author, Date);
}
