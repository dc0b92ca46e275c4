using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Lornetec.Opc;

// Safe XML seams:
// - `XDocument.Load` with DTD processing prohibited
// - `XDocument.Save` with UTF-8 encoding, no BOM, no indentation
internal static class OpcXml
{
    // Parse relationship and content-types XML with DTD processing
    // prohibited and the document bounded by its byte length.
    internal static XDocument Parse(byte[] bytes, OpcPackageError reason, string subject)
    {
        try
        {
            using var input = new MemoryStream(bytes, writable: false);

            using var reader = XmlReader.Create(input, new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersInDocument = bytes.Length
            });
            
            return XDocument.Load(reader, LoadOptions.PreserveWhitespace);
        }
        catch (Exception exception) when (exception is XmlException or InvalidOperationException)
        {
            throw new OpcPackageException(reason, "Invalid OPC metadata XML", subject, exception);
        }
    }

    internal static byte[] Serialize(XDocument document)
    {
        // Ensure we use compact notation:
        using var output = new MemoryStream();
        var settings = new XmlWriterSettings
        {
            Encoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false), 

            Indent = false, // No CR/LF

            OmitXmlDeclaration = document.Declaration is null, 
            // Declaration only when the document has one

            CloseOutput = false
        };
        // The writer must be disposed before ToArray so that buffered output is flushed.
        // CloseOutput false leaves the stream readable.
        using (XmlWriter writer = XmlWriter.Create(output, settings))
        {
            document.Save(writer);
        }
        return output.ToArray();
    }

    internal static bool HasInvalidChars(string value)
    {
        try
        {
            // It returns true when the value holds a character XML forbids.
            XmlConvert.VerifyXmlChars(value);
            return false;
        }
        catch (XmlException)
        {
            return true;
        }
    }
}
