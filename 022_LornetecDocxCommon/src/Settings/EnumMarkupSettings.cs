/*
 * Markup option enums, all serialized to JSON as member names rather than numbers. Renaming a
 * member therefore breaks JSON that holds the old name, while changing its number does not.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Json;

namespace Lornetec.Docx.Common.Settings;

[Serializable]
[JsonConverter(typeof(StringEnumConverter))]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum UnderlineStyle
{
   None = 0,
   SingleLine = 1,
   DoubleLine = 2,
   Thick = 3
}

[Serializable]
[JsonConverter(typeof(StringEnumConverter))]
public enum StrikethroughStyle
{
   None = 0,
   SingleLine = 1,
   DoubleLine = 2
}

[Serializable]
[JsonConverter(typeof(StringEnumConverter))]
public enum ExcelRedlineCompareType
{
   /// <summary>
   /// Zero is the value of an unset field, so comparing both values and formulas is what an
   /// uninitialized setting means.
   /// </summary>
   ValuesAndFormulas = 0,
   ValuesOnly = 1,
   FormulasOnly = 2
}

[Serializable]
[JsonConverter(typeof(StringEnumConverter))]
public enum WordMarkupRevisedLineMark
{
   None = 0,
   Left = 1,
   Right = 2
}

/// <summary>
/// Unlike the other enums here, this one goes through CamelCaseStringEnumConverter instead of
/// StringEnumConverter.
/// </summary>
[Serializable]
[JsonConverter(typeof(CamelCaseStringEnumConverter))]
public enum ParagraphMarkerRevisionOptions
{
   NoMarkup = 0,
   ShowPilcrow = 1
}
