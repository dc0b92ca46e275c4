/*
 * Qualified names for the Dublin Core terms elements created and modified.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.Utility;

internal static class DCTERMS
{
    private static readonly XNamespace dc = "http://purl.org/dc/terms/";

    public static readonly XName created = dc + "created";
    public static readonly XName modified = dc + "modified";
}
