using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables.Composite;

/// <summary>
/// A table whose rows are placed in w:tbl elements inside a "dr:compositeTable" container
/// This is used to represent table row changes such as insertions or deletions
/// </summary>
internal sealed class CompositeTable
{
    /// <summary>
    /// The source XElement from which this instance was created
    /// </summary>
    public IReadOnlyXElement SourceElement { get; }

    /// <summary>
    /// Inner tables - one for each table that is represented as part of this virtual table
    /// </summary>
    public IReadOnlyList<IReadOnlyXElement> Tables { get; }

    /// <summary>
    /// Constructor. Prefer using <see cref="From"/>
    /// </summary>
    /// <param name="sourceElement">Where this instance came from</param>
    /// <param name="tables">The inner tables</param>
    private CompositeTable(IReadOnlyXElement sourceElement, IReadOnlyList<IReadOnlyXElement> tables)
    {
        SourceElement = sourceElement;
        Tables = tables;
    }

    /// <summary>
    /// Makes a new instance of <see cref="CompositeTable"/> from the given element
    /// </summary>
    /// <param name="element">The XML containing a dr:compositeTable</param>
    public static CompositeTable From(IReadOnlyXElement element)
    {
        // Only a dr:compositeTable wrapper is accepted; anything else is rejected rather than read
        // as a table.
        if (element.Name != DR.compositeTable)
            throw new DocxCompareException($"Unexpected composite table element {element.Name.LocalName}.");

        // The direct children keep document order, and that order fixes the row order of the
        // virtual table.
        var tables = element.Elements().ToList();
        // Every child must be a w:tbl, so one stray element rejects the whole wrapper instead of
        // being skipped.
        if (tables.Any(child => child.Name != XNames.W.tbl))
            throw new DocxCompareException("Unexpected child inside composite table wrapper.");

        return new CompositeTable(element, tables);
    }
}
