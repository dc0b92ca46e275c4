/*
 * Tests the OPC package reader and writer against docx bytes that the Open XML SDK builds in
 * memory. Each test makes a one-paragraph document with BuildDocx, opens it with OpcPackage.Open
 * and, where it needs the main part, finds it by following the package-level officeDocument
 * relationship. Tests that change the package serialize it with ToArray and reopen the bytes, once
 * also with the SDK, to check that parts, content types and relationships persist.
 */
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Opc;
using Xunit;

namespace Lornetec.Word.Tests;

public class OpcPackageTests
{
    /// <summary>
    /// The tests select the main-part relationship by exact match on this type string.
    /// </summary>
    private const string OfficeDocumentRelationship =
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

    /// <summary>
    /// The SDK writes the package into the stream only when the document is disposed, so ToArray is
    /// called after the using block ends.
    /// </summary>
    private static byte[] BuildDocx(string text)
    {
        using var stream = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new Document(new Body(new Paragraph(new Run(new Text(text)))));
        }
        return stream.ToArray();
    }

    /// <summary>
    /// Reads the whole part as UTF-8 text. Any failure comes from GetPart, which throws when the
    /// part is missing.
    /// </summary>
    private static string ReadPart(OpcPackage package, OpcPartName name)
    {
        using var reader = new StreamReader(package.GetPart(name).OpenRead(), Encoding.UTF8);
        return reader.ReadToEnd();
    }

    [Fact]
    public void OpenReadsMainPartThroughPackageRelationship()
    {
        using var package = OpcPackage.Open(new MemoryStream(BuildDocx("hello opc")));

        var relationship = package.GetRelationships(OpcRelationshipSource.Package)
            .Single(r => r.RelationshipType == OfficeDocumentRelationship);
        // ResolvedPartName is nullable; for this internal target it gives the absolute part name
        // that GetPart accepts.
        var mainName = relationship.ResolvedPartName!.Value;

        Assert.Equal(OpcTargetMode.Internal, relationship.TargetMode);
        // Contains is used because the content type is only checked for the main-document suffix.
        Assert.Contains("wordprocessingml.document.main+xml", package.GetPart(mainName).ContentType);
        Assert.Contains("hello opc", ReadPart(package, mainName));
    }

    [Fact]
    public void ReplacedPartSurvivesWriteAndReopen()
    {
        byte[] saved;
        OpcPartName mainName;
        using (var package = OpcPackage.Open(new MemoryStream(BuildDocx("before"))))
        {
            mainName = package.GetRelationships(OpcRelationshipSource.Package)
                .Single(r => r.RelationshipType == OfficeDocumentRelationship).ResolvedPartName!.Value;
            // A plain string replace on the part's XML turns the text node "before" into "after".
            var xml = ReadPart(package, mainName).Replace("before", "after");
            package.ReplacePart(mainName, new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            // The bytes are taken while the package is still open, and then reopened from a new
            // stream.
            saved = package.ToArray();
        }

        using var reopened = OpcPackage.Open(new MemoryStream(saved));
        Assert.Contains("after", ReadPart(reopened, mainName));

        // The OpenXml SDK can still open what was written.
        using var sdk = WordprocessingDocument.Open(new MemoryStream(saved), false);
        // An SDK body text of exactly "after" shows that the replaced part still parses as the
        // main document.
        Assert.Equal("after", sdk.MainDocumentPart!.Document!.Body!.InnerText);
    }

    [Fact]
    public void AddedPartGetsContentTypeAndDefaultInternalRelationship()
    {
        using var package = OpcPackage.Open(new MemoryStream(BuildDocx("x")));
        var name = OpcPartName.Parse("/word/custom.xml");
        package.AddPart(name, "application/xml", new MemoryStream(Encoding.UTF8.GetBytes("<a/>")));
        // NextRelationshipId supplies an id not yet used among the package relationships. No
        // target mode is passed for the relative target "word/custom.xml", and the assertion below
        // expects Internal.
        var rel = package.AddRelationship(OpcRelationshipSource.Package, package.NextRelationshipId(OpcRelationshipSource.Package),
            "urn:test", "word/custom.xml");

        using var reopened = OpcPackage.Open(new MemoryStream(package.ToArray()));
        Assert.Equal("application/xml", reopened.GetPart(name).ContentType);
        Assert.Equal(OpcTargetMode.Internal, rel.TargetMode);
        // After the round trip, the relationship with the same id resolves to /word/custom.xml.
        Assert.Contains(reopened.GetRelationships(OpcRelationshipSource.Package), r => r.Id == rel.Id && r.ResolvedPartName == name);
    }

    [Fact]
    public void MissingPartThrowsAndTryGetReportsFalse()
    {
        using var package = OpcPackage.Open(new MemoryStream(BuildDocx("x")));
        var missing = OpcPartName.Parse("/word/nothing.xml");

        // A missing part yields false from TryGetPart, while GetPart throws; any exception type is
        // accepted.
        Assert.False(package.TryGetPart(missing, out _));
        Assert.ThrowsAny<System.Exception>(() => package.GetPart(missing));
    }

    [Fact]
    public void NonZipStreamIsRejected()
    {
        // The bytes are not a zip archive, so Open must fail; only the fact that some exception is
        // thrown is checked.
        Assert.ThrowsAny<System.Exception>(() => OpcPackage.Open(new MemoryStream(Encoding.UTF8.GetBytes("not a zip"))));
    }
}
