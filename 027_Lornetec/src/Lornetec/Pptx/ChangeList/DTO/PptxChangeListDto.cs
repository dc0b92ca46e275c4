/*
 * Serializable payload for a presentation change list. It pairs slide tokens with operation, note
 * and inline markup DTO types from the document change list, and every property is written to JSON
 * in camel case.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Json.DTO.MarkupScheme;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Pptx.ChangeList.DTO;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
internal sealed record PptxChangeListDto
{
    public required IReadOnlyList<PptxTokenDto> DocumentTokens { get; init; }

    public required IReadOnlyList<OperationDto> Operations { get; init; }

    public required IReadOnlyList<NoteDto> Notes { get; init; }

    /// <summary>
    /// The JSON key comes from this property name, so the redline settings are written as
    /// inlineMarkupScheme.
    /// </summary>
    public required RedlineSettingsDto InlineMarkupScheme { get; init; }
}
