using System;
using System.Xml;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    /// <summary>
    /// XMP XML I/O utility — resilient parsing and serialization.
    /// </summary>
    /// <remarks>
    /// When an XMP packet is structurally broken (undeclared namespace prefixes, stray control
    /// characters), parse attempts throw <see cref="XmlException"/>. ParseWithRepair repairs
    /// the text and parses it a second time.
    /// </remarks>
    internal static class XmpSerializer
    {
        /// <summary>
        /// Parses XMP packet bytes as an XDocument, falling back to XmpRepair when the raw
        /// text is structurally broken (undeclared namespace prefixes or stray control chars).
        /// </summary>
        public static XDocument ParseWithRepair(byte[] bytes)
        {
            // The BOM is trimmed because it would otherwise be read as text before the first node.
            string raw = System.Text.Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

            try { return ParseXmp(raw); }
            catch (XmlException)
            {
                // The repair starts again from the raw bytes, so character cleaning is done before
                // namespace repair sees the text.
                raw = XmpRepair.CleanInvalidXmlChars(bytes);
                // If the repaired text still fails to parse, this second XmlException goes to the
                // caller.
                return ParseXmp(XmpRepair.RepairXmpNamespaces(raw));
            }
        }

        /// <summary>
        /// Serializes an XDocument into UTF-8 bytes without a byte order mark.
        /// </summary>
        public static byte[] Serialize(XDocument doc)
        {
            using var ms = new System.IO.MemoryStream();
            // UTF8Encoding(false) keeps the BOM out, because a BOM would sit in front of the
            // packet bytes in the PDF.
            using var sw = new System.IO.StreamWriter(ms, new System.Text.UTF8Encoding(false));
            doc.Save(sw);
            sw.Flush();
            return ms.ToArray();
        }

        /// <summary>Parses XMP XML with conformance fragments allowed (no single root element required).</summary>
        private static XDocument ParseXmp(string raw)
        {
            // Fragment level accepts XMP text with several top-level nodes, such as the xpacket
            // processing instructions around the x:xmpmeta element.
            var settings   = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
            using var reader = XmlReader.Create(new System.IO.StringReader(raw), settings);
            return XDocument.Load(reader);
        }
    }
}
