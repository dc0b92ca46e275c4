/*
 * Reads the signing certificate embedded in a VSTO deployment file or an application manifest. The
 * public entry point picks a reader by file extension. Both readers load the XML, find the first
 * XML Signature element and decode the first X509Certificate inside it. Any failure becomes a
 * debug log entry and a null result.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using log4net;

namespace Lornetec.CompareTool.Setup;

internal static class CertificateExtractor
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CertificateExtractor));

    /// <summary>
    /// Extracts the signing certificate from a VSTO or manifest file, or returns null if the
    /// file type is not supported or no certificate can be read.
    /// </summary>
    public static X509Certificate2? GetCertificateFromFile(string filePath)
    {
        // Extensions match ignoring case, so "Addin.VSTO" is read; any other extension returns
        // null without opening the file.
        if (filePath.EndsWith(".vsto", StringComparison.OrdinalIgnoreCase))
        {
            return ExtractCertificateFromVsto(filePath);
        }

        if (filePath.EndsWith(".manifest", StringComparison.OrdinalIgnoreCase))
        {
            return ExtractCertificateFromManifest(filePath);
        }

        return null;
    }

    private static X509Certificate2? ExtractCertificateFromVsto(string vstoPath)
    {
        // A missing file returns null before any parsing; the manifest reader has no such check
        // and relies on its catch instead.
        if (!File.Exists(vstoPath))
        {
            Log.Debug($"VSTO file not found: {vstoPath}");
            return null;
        }

        try
        {
            var doc = new XmlDocument();
            doc.Load(vstoPath);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // Binding ds to the W3C XML Signature namespace lets the queries match signature
            // elements whatever prefix the file itself uses.
            nsmgr.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            XmlNode? signatureNode = doc.SelectSingleNode("//ds:Signature", nsmgr);
            if (signatureNode != null)
            {
                // Only the first certificate under the signature is read, so when a chain is
                // embedded the result is whichever certificate comes first.
                XmlNode? certNode = signatureNode.SelectSingleNode(".//ds:X509Certificate", nsmgr);
                if (certNode != null)
                {
                    // Bad base64 throws FormatException, which is caught below along with XML and
                    // certificate load errors.
                    return X509CertificateLoader.LoadCertificate(Convert.FromBase64String(certNode.InnerText));
                }

                Log.Debug("No certificate found in VSTO file.");
            }
            else
            {
                Log.Debug("No signature found in VSTO file.");
            }
        }
        catch (Exception e)
        {
            Log.Debug($"Failed to extract certificate from VSTO file: {e.Message}");
        }

        return null;
    }

    private static X509Certificate2? ExtractCertificateFromManifest(string manifestPath)
    {
        try
        {
            using var fileStream = new FileStream(manifestPath, FileMode.Open, FileAccess.Read);
            // The stream overload catches its own parse errors, so this catch mainly sees failures
            // opening the file, such as a missing path.
            return ExtractCertificateFromManifest(fileStream);
        }
        catch (Exception e)
        {
            Log.Debug($"Failed to extract certificate from manifest: {e.Message}");
        }

        return null;
    }

    private static X509Certificate2? ExtractCertificateFromManifest(Stream manifestStream)
    {
        try
        {
            var doc = new XmlDocument();
            doc.Load(manifestStream);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            XmlNode? signatureNode = doc.SelectSingleNode("//ds:Signature", nsmgr);
            if (signatureNode != null)
            {
                XmlNode? certNode = signatureNode.SelectSingleNode(".//ds:X509Certificate", nsmgr);
                if (certNode != null)
                {
                    return X509CertificateLoader.LoadCertificate(Convert.FromBase64String(certNode.InnerText));
                }
            }
        }
        catch (Exception e)
        {
            Log.Debug($"Failed to parse manifest for certificate: {e.Message}");
        }

        return null;
    }
}
