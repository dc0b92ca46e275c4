/*
 * Chooses whether a page count covers the whole document or one section.
 */
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

[JsonConverter(typeof(CamelCaseStringEnumConverter))]
public enum PageCountType
{
    Document,
    Section
}
