/*
 * Names the kinds of break (line, page, column and paragraph) and serializes them through
 * CamelCaseStringEnumConverter.
 */
using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

[Serializable]
[JsonConverter(typeof(CamelCaseStringEnumConverter))]
public enum ChangeListBreakType
{
    Line,
    Page,
    Column,
    Paragraph
}
