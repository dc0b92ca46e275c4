/*
 * Flag set of text decorations for a table cell, which can be combined.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.Docx.Common.Settings;

[Serializable]
[Flags]
[SuppressMessage("ReSharper", "InconsistentNaming")]
[JsonConverter(typeof(StringEnumConverter))]
public enum CellTextDecoration
{
   /// <summary>
   /// Each member is its own bit, so Underline | Bold has the value 5 and None means no bits are
   /// set.
   /// </summary>
   None = 0,
   Underline = 1 << 0,
   StrikeThrough = 1 << 1,
   Bold = 1 << 2
}
