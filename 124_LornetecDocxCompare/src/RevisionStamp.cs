/*
 * Writes an engine version attribute on the revision's main part root, then reads it back from a
 * saved DOCX together with a flag for whether any element below the root has a paragraph index
 * attribute. Reading streams the main part through XmlReader with DTDs prohibited and no resolver,
 * and it stops at the first indexed element.
 */
using System.Globalization;
using System.Xml;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.Compare;

public static class RevisionStamp
{
    public const int EngineVersion = 1;

    internal static void Apply(DocxDocument revision)
    {
        revision.MainDocxPart.XRoot.SetAttributeValue(DR.engineVersion, EngineVersion);
    }

    public static RevisionMarkup Read(FilePath docx)
    {
        using var document = DocxDocument.Open(docx);
        using var source = document.MainDocxPart.GetStream();
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using var reader = XmlReader.Create(source, settings);
        var markupNamespace = DR.Namespace.NamespaceName;
        reader.MoveToContent();
        // NumberStyles.None rejects signs and surrounding whitespace, so a missing attribute or a
        // value such as '-1' yields a null version.
        var engineVersion = int.TryParse(reader.GetAttribute(DR.engineVersion.LocalName, markupNamespace),
            NumberStyles.None,
            CultureInfo.InvariantCulture,
            out var version)
            ? (int?)version
            : null;
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.GetAttribute(DR.paragraphIndex.LocalName, markupNamespace) != null)
            {
                return new RevisionMarkup(engineVersion, HasParagraphIndices: true);
            }
        }

        return new RevisionMarkup(engineVersion, HasParagraphIndices: false);
    }
}

public sealed record RevisionMarkup(int? EngineVersion, bool HasParagraphIndices);
