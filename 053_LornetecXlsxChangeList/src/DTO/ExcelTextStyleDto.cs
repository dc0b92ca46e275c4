/*
 * Pairs a text colour with a CellTextDecoration, serialized with camelCase names.
 */
using System;
using System.Drawing;

using Lornetec.Docx.Common.Settings;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Xlsx.ChangeList.DTO;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ExcelTextStyleDto
{
    [JsonConverter(typeof(Json.ColorToHexConverter))]
    public required Color TextColour { get; init; }
    
    /// <summary>
    /// Decoration is a required public field rather than a property; Newtonsoft still serializes it
    /// through Json.CamelCaseStringEnumConverter.
    /// </summary>
    [JsonConverter(typeof(Json.CamelCaseStringEnumConverter))]
    public required CellTextDecoration Decoration;
}
