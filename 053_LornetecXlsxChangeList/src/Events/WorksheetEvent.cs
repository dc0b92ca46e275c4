using System;
using System.Runtime.CompilerServices;


namespace Lornetec.Xlsx.ChangeList.Events;

#pragma warning disable CA1716 // Identifiers should not match keywords
/// <summary>
/// Describes a change to a worksheet found in two <see cref="DTO.ChangeListDto"/>s.
/// </summary>
public abstract record WorksheetEvent
{
    /// <summary>
    /// The private constructor means only the four nested records can derive from this type. Code
    /// that switches over an event can therefore treat InsertSpan, DeleteSpan, ModifyData and
    /// ModifyFormula as the complete set.
    /// </summary>
    private WorksheetEvent()
    { }

    /// <summary>
    /// This class represents range(s) of freshly inserted content in a worksheet.
    /// </summary>
    public sealed record InsertSpan(EditScope.Span Span) : WorksheetEvent;

    /// <summary>
    /// This class represents range(s) of removed content from a worksheet.
    /// </summary>
    public sealed record DeleteSpan(EditScope.Span Span) : WorksheetEvent;

    /// <summary>
    /// This class represents range(s) of modified worksheet values.
    /// </summary>
    public sealed record ModifyData(EditScope.Range Range) : WorksheetEvent;

    /// <summary>
    /// This class represents range(s) of modified worksheet formulas.
    /// </summary>
    public sealed record ModifyFormula(EditScope.Range Range) : WorksheetEvent;
}
#pragma warning restore CA1716 // Identifiers should not match keywords
