using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    /// <summary>
    /// General-purpose repair for broken XMP packets inside PDFs.
    /// Handles issues like stray ampersands, malformed tags and undeclared namespace prefixes,
    /// so the packet is structurally valid XML by the time we parse it.
    /// </summary>
    internal static class XmpRepair
    {
        /// <summary>
        /// Well-known namespace URIs keyed by the conventional XMP/PDF prefix.
        /// Prefixes not in this table fall back to a synthetic lornetec:xmp:fallback/ URI
        /// so that the packet is still structurally valid even for unknown prefixes.
        /// </summary>
        private static readonly Dictionary<string, string> KnownNamespaces = new()
        {
            ["x"]     = "adobe:ns:meta/",
            ["rdf"]   = "http://www.w3.org/1999/02/22-rdf-syntax-ns#",
            ["xmp"]   = "http://ns.adobe.com/xap/1.0/",
            ["xap"]   = "http://ns.adobe.com/xap/1.0/",
            ["xmpMM"] = "http://ns.adobe.com/xap/1.0/mm/",
            ["dc"]    = "http://purl.org/dc/elements/1.1/",
            ["pdf"]   = "http://ns.adobe.com/pdf/1.3/",
        };

        /// <summary>
        /// Matches '&amp;' characters that are NOT the start of a valid XML entity reference.
        /// Such text is not well-formed according to XML 1.0.
        /// </summary>
        private static readonly Regex StrictXmlEntityRegex = new(
            @"&(?!(?:amp|lt|gt|apos|quot|#[0-9]+|#x[0-9a-fA-F]+);)",
            RegexOptions.Compiled);

        /// <summary>
        /// Order matters: ampersands are escaped before the tag pass, otherwise a stray '&amp;' is
        /// reported as an XmlException in TrimInvalidXmlToLastSafeTag and that pass escapes an
        /// innocent tag instead.
        /// </summary>
        public static string RepairXmpNamespaces(string text)
        {
            text = StrictXmlEntityRegex.Replace(text, "&amp;");

            text = TrimInvalidXmlToLastSafeTag(text);

            var nameTable       = new NameTable();
            var nsMgr           = new XmlNamespaceManager(nameTable);
            int fallbackCounter = 0;
            var sb              = new System.Text.StringBuilder();

            // Namespaces = false makes the reader take "dc:title" as one plain name, so an
            // undeclared prefix does not throw here; LocalName then holds the whole qualified
            // name.
            using (var reader = new XmlTextReader(new System.IO.StringReader(text), nameTable)
            {
                Namespaces = false,
                XmlResolver = null
            })
            using (var writer = new XmlTextWriter(new System.IO.StringWriter(sb))
            {
                Namespaces = false
            })
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Every element pushes a scope, and each scope is popped exactly once,
                            // either right away for an empty element or at its EndElement.
                            nsMgr.PushScope();
                            string         tag       = reader.LocalName;
                            int            colonIdx  = tag.IndexOf(':');
                            var            prefixes  = new List<string>();

                            writer.WriteStartElement(tag);

                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    // Declarations are recorded before the element prefix is
                                    // checked, so a prefix declared on the same element is found
                                    // and no duplicate xmlns attribute gets written.
                                    if (reader.LocalName.StartsWithIgnoringCase("xmlns:"))
                                        nsMgr.AddNamespace(reader.LocalName.Substring(6), reader.Value);
                                    else if (reader.LocalName.IndexOf(':') > 0)
                                        prefixes.Add(reader.LocalName.Substring(0, reader.LocalName.IndexOf(':')));
                                    writer.WriteAttributeString(reader.LocalName, reader.Value);
                                }
                                reader.MoveToElement();
                            }

                            // After processing attributes, fix up any undeclared element or attribute prefix.
                            if (colonIdx > 0)
                                prefixes.Insert(0, tag.Substring(0, colonIdx));
                            foreach (string prefix in prefixes)
                            {
                                // A prefix with no in-scope binding gets a URI from
                                // KnownNamespaces, or a numbered fallback. Example: two unknown
                                // prefixes become lornetec:xmp:fallback/1/ and
                                // lornetec:xmp:fallback/2/.
                                if (nsMgr.LookupNamespace(prefix).IsNullOrEmpty())
                                {
                                    if (!KnownNamespaces.TryGetValue(prefix, out string? uri))
                                    {
                                        // Prefix is unknown — synthesise a safe URI.
                                        fallbackCounter++;
                                        uri = $"lornetec:xmp:fallback/{fallbackCounter}/";
                                    }

                                    // Declare the binding on this element.
                                    nsMgr.AddNamespace(prefix, uri);
                                    // The declaration is written on the element that uses the
                                    // prefix, so it covers that element and its descendants only.
                                    writer.WriteAttributeString("xmlns:" + prefix, uri);
                                }
                            }

                            // An empty element raises no EndElement node, so its scope and writer
                            // element are closed here.
                            if (reader.IsEmptyElement)
                            {
                                nsMgr.PopScope();
                                writer.WriteEndElement();
                            }
                            break;

                        case XmlNodeType.EndElement:
                            nsMgr.PopScope();
                            writer.WriteEndElement();
                            break;

                        // Node types not handled here, such as CDATA or the XML declaration, are
                        // dropped from the output.
                        case XmlNodeType.ProcessingInstruction:
                            writer.WriteProcessingInstruction(reader.Name, reader.Value);
                            break;

                        case XmlNodeType.Text:
                            writer.WriteString(reader.Value);
                            break;

                        case XmlNodeType.Whitespace:
                            writer.WriteWhitespace(reader.Value);
                            break;

                        case XmlNodeType.Comment:
                            writer.WriteComment(reader.Value);
                            break;
                    }
                }

                writer.Flush();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Repeatedly escapes the last tag that starts before the first XmlException, so the
        /// rest of the packet can be parsed, giving up after 20 attempts.
        ///
        /// Returns the input unchanged when well-formed throughout or when the error position
        /// cannot be mapped to a preceding tag.
        /// </summary>
        private static string TrimInvalidXmlToLastSafeTag(string text)
        {
            // Each pass escapes at most one tag, and the loop stops after 20 passes. Text can
            // still be malformed after that, and it is returned as it stands.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                try
                {
                    using var reader = new XmlTextReader(new System.IO.StringReader(text))
                    {
                        Namespaces = false, // mirror the main pass so prefix handling stays identical
                        XmlResolver = null,
                    };
                    while (reader.Read())
                    {
                        // If we reach EOF without exception, the packet is well-formed.
                    }

                    return text;
                }
                catch (XmlException e)
                {
                    int errorOffset = LinePositionToIndex(text, e.LineNumber, e.LinePosition);
                    // Zero or negative means the exception carried no usable position, since
                    // LineNumber and LinePosition are 0 in that case.
                    if (errorOffset <= 0 || errorOffset > text.Length) return text;

                    // Searches backward from the character just before the error, so a '<' at the
                    // error position itself still counts.
                    int lastSafeTagStart = text.LastIndexOf('<', errorOffset - 1);
                    if (lastSafeTagStart < 0) return text;

                    // Example: for "<a><b x></a>", the '<' of "<b x>" and its matching '>' become
                    // "&lt;" and "&gt;", turning the tag into text.
                    int lastSafeTagEnd = text.IndexOf('>', lastSafeTagStart + 1);
                    if (lastSafeTagEnd < 0)
                    {
                        // Unclosed tag — escape it so the rest of the packet is still parseable.
                        text = string.Concat(text.AsSpan(0, lastSafeTagStart), "&lt;".AsSpan(), text.AsSpan(lastSafeTagStart + 1));
                        continue;
                    }

                    text = text.Substring(0, lastSafeTagStart)
                         + "&lt;"
                         + text.Substring(lastSafeTagStart + 1, lastSafeTagEnd - lastSafeTagStart - 1)
                         + "&gt;"
                         + text.Substring(lastSafeTagEnd + 1);
                }
            }

            return text;
        }

        /// <summary>
        /// Converts a 1-based (line, position) pair to an absolute index in <paramref name="text"/>.
        /// </summary>
        private static int LinePositionToIndex(string text, int line, int linePos)
        {
            // Counts only '\n' as a line break, so text with bare CR line endings maps every error
            // to line 1.
            int currentLine = 1;
            int i = 0;
            while (currentLine < line && i < text.Length)
            {
                if (text[i] == '\n') currentLine++;
                i++;
            }
            // Example: line 2, position 3 in "ab\ncdef" gives index 3 + 3 - 1 = 5, which is 'e'.
            return i + linePos - 1;
        }

        /// <summary>
        /// Unconditionally replaces every character that the XML 1.0 spec forbids
        /// before the text is handed to an XML reader, so that stray characters do not
        /// cause the entire packet to be rejected.
        /// </summary>
        /// <remarks>
        /// XML 1.0 allows exactly three whitespace characters: Tab (x09), LF (x0A), CR (x0D) and
        /// the range #x20–#xD7FF plus #xE000–#xFFFD. Anything outside that range — such as stray
        /// ASCII control bytes like 0x00–0x08, 0x0B, 0x0C, or 0x0E–0x1F, or unpaired surrogate code units —
        /// is replaced.
        /// </remarks>
        public static string CleanInvalidXmlChars(byte[] bytes)
        {
            using var stream   = new System.IO.MemoryStream(bytes);
            // StreamReader falls back to UTF-8 when there is no BOM and drops a BOM if one is
            // present, so the result matches the first decode in ParseWithRepair.
            using var reader   = new System.IO.StreamReader(stream);
            string    rawText  = reader.ReadToEnd();
                // A well-formed surrogate pair encodes a character above U+FFFF, which XML 1.0
                // allows, so only unpaired surrogate code units are replaced.
                return Regex.Replace(rawText,
                    @"[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]",
                    "�");
        }
    }
}
