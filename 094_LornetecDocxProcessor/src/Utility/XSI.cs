/*
 * Qualified names for the XML Schema instance attributes schemaLocation, noNamespaceSchemaLocation
 * and type, in the standard XSI namespace.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.Utility;

internal static class XSI
{
    private static readonly XNamespace ns =
        "http://www.w3.org/2001/XMLSchema-instance";

    public static readonly XName schemaLocation = ns + "schemaLocation";
    public static readonly XName noNamespaceSchemaLocation = ns + "noNamespaceSchemaLocation";
    public static readonly XName type = ns + "type";
}
