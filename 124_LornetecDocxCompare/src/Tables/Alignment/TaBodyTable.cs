/*
 * Pairs a body-level table element with the id that keys it.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables.Alignment
{
    internal sealed record TaBodyTable(XElement Table, string Id);
}
