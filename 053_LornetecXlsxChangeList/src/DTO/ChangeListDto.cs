using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Lornetec.Xlsx.ChangeList.DTO;

/// <summary>
/// A container for a change list.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public sealed record ChangeListDto
{
    /// <summary>
    /// An initial set of tokens of the first document in comparison.
    /// </summary>
    public required IReadOnlyList<TokenDto> DocumentTokens { get; init; }

    /// <summary>
    /// A detailed list of change operations, yielded by the change list algorithm
    /// to transform the <see cref="DocumentTokens"/> into the second document's token list.
    /// </summary>
    public required IReadOnlyList<OperationDto> Operations { get; init; }

    /// <summary>
    /// All formulas that were modified in a compared worksheet.
    /// </summary>
    public required IReadOnlyList<FormulaDto> Formulas { get; init; }

    /// <summary>
    /// A description of the <see cref="OperationDto.CellValueOperationDto"/> markup scheme
    /// suitable for custom styling in rendering.
    /// </summary>
    public required ExcelRedlineMarkupDto InlineMarkupScheme { get; init; }

    /// <summary>
    /// This is the copy constructor a `with` expression uses. The attribute declares that it
    /// assigns every required member itself.
    /// </summary>
    [SetsRequiredMembers]
    private ChangeListDto(ChangeListDto original)
    {
        // Only references are copied, so a copy shares the original's token, operation and formula
        // lists. A newly added required member must also be assigned here, or copies will leave it
        // at its default.
        DocumentTokens = original.DocumentTokens;
        Operations = original.Operations;
        Formulas = original.Formulas;
        InlineMarkupScheme = original.InlineMarkupScheme;
    }

    /// <summary>
    /// Serialization only, do not use!
    /// </summary>
    public ChangeListDto()
    { }
}
