/*
 * Read-only views of a DOCX package: the document exposes its main part, which exposes its
 * optional related parts, and each part offers its XML root, relationships and raw stream. Readers
 * such as ThemeCache go through MainDocxPart, checking optional parts for null before reading
 * their XRoot.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Styles;
using Lornetec.Opc;
using Lornetec.Xml;
using IO = System.IO;

namespace Lornetec.Docx.Format;

public interface IReadOnlyDocxDocument : ICloneable, IDisposable
{
    IReadOnlyDocxPart CoreProperties { get; }

    IReadOnlyDocxPart ExtendedProperties { get; }

    IReadOnlyMainDocxPart MainDocxPart { get; }

    IEnumerable<IReadOnlyDocxPart> ContentParts { get; }

    byte[] GetDocumentByteArray();

    string FilePath { get; }

    void SaveAs(string filename);

    /// <summary>
    /// Returns a concrete DocxDocument, editable or not according to the flag.
    /// </summary>
    DocxDocument Clone(bool isEditable);
}

public interface IReadOnlyMainDocxPart : IReadOnlyDocxPart
{
    /// <summary>
    /// Redeclares XRoot without nullability, so the main part is expected to carry XML; ThemeCache
    /// still asserts non-null before reading w:background.
    /// </summary>
    new IReadOnlyXElement XRoot { get; }

    IReadOnlyDocxPart? FootnotesPart { get; }

    IReadOnlyDocxPart? EndnotesPart { get; }

    IReadOnlyDocxPart? StylesPart { get; }

    /// <summary>
    /// Null when the package has no theme; ThemeCache then uses its built-in Office palette.
    /// </summary>
    IReadOnlyDocxPart? ThemePart { get; }

    IReadOnlyDocxPart? CommentsPart { get; }

    IReadOnlyDocxPart? CommentIdsPart { get; }

    IReadOnlyDocxPart? CommentsExtendedPart { get; }

    IReadOnlyDocxPart? CommentsExtensiblePart { get; }
    
    StyleDefinitions StylesPartDefinitions { get; }

    IReadOnlyDocxPart? NumberingDefinitionsPart { get; }

    IEnumerable<IReadOnlyDocxPart> HeaderParts { get; }

    IEnumerable<IReadOnlyDocxPart> FooterParts { get; }

    IEnumerable<IReadOnlyDocxPart> ChartParts { get; }

    /// <summary>
    /// Holds w:clrSchemeMapping; when null, ThemeCache skips the mapping step.
    /// </summary>
    IReadOnlyDocxPart? Settings { get; }

    IReadOnlyGlossaryPart? GlossaryPart { get; }

    IReadOnlyDictionary<string, NumberingDefinition> NumberingDefinitions { get; }

    IReadOnlyDictionary<string, AbstractNumberingDefinition> AbstractNumberingDefinitions { get; }

    IReadOnlyDictionary<CommentId, IReadOnlyXElement> CommentsDict { get; }

    EffectiveStyleDefinitionsCache EffectiveStyleDefinitionsCache { get; }

    /// <summary>
    /// When this returns true, the out footnote is non-null, per NotNullWhen.
    /// </summary>
    bool TryGetFootnoteById(FootnoteId id, [NotNullWhen(true)] out IReadOnlyXElement? footnote);

    bool TryGetEndnoteById(EndnoteId id, [NotNullWhen(true)] out IReadOnlyXElement? endnote);
}

public interface IReadOnlyGlossaryPart : IReadOnlyDocxPart
{
    DocxPart? EndnotesPart { get; }

    DocxPart? FootnotesPart { get; }
}

public interface IReadOnlyDocxPart
{
    string ContentType { get; }

    bool IsImagePart { get; }

    IReadOnlyXElement? XRoot { get; }

    IEnumerable<IReadOnlyDocxPart> RelatedParts { get; }

    IReadOnlyList<OpcRelationship> Relationships { get; }

    bool IsXml { get; }

    IReadOnlyDocxPart? GetPartById(string id);

    bool TryGetPartById(string id, out IReadOnlyDocxPart? part);

    bool TryGetReferenceRelationship(string id, out OpcRelationship? relationship);

    IO.Stream GetStream();

    public OpcPart PackagePart { get; }
}
