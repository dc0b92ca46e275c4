/*
 * Identifies a document part: the main body, headers, footers, footnotes, endnotes or comments.
 */
using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Models.Operations;

[Serializable]
[JsonConverter(typeof(CamelCaseStringEnumConverter))]
public enum PartType
{
    /// <summary>
    /// Main is 0, so it is the default value.
    /// </summary>
    Main,
    Header,
    Footer,
    Footnote,
    Endnote,
    Comment
}
