/*
 * Builds a .docx from plain text. The blank package embedded as manifest resources is copied into
 * a new working folder beside the destination. The text is then turned into WordprocessingML
 * paragraphs and inserted at the start of the body in word/document.xml. Finally the folder is
 * zipped to the destination and deleted. Each '\n' starts a new paragraph, and each run gets the
 * same font on its ascii, hAnsi and cs attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xml;
using System.Reflection;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

// ReSharper disable once CheckNamespace
namespace Lornetec.Docx.Processor;

public static class DocumentBuilder
{
    public const string DefaultFontFamily = "Calibri";

    private static readonly Assembly _assembly = Assembly.GetExecutingAssembly();

    public static void CreateDocxFromText(FilePath destination, string content, string fontName)
    {
        Directory workingDirectory;
        // Keeps drawing random eight-character suffixes until the folder name does not exist, so
        // an existing folder is not reused.
        do
        {
            workingDirectory = destination.Parent / FilePathExtensions.Dir($"working-{GuidExtensions.Identifier(8)}");
        }
        while (workingDirectory.Exists);

        // The blank package must be on disk before document.xml can be loaded and rewritten, and
        // the zip must come after that save.
        CopyEmbeddedResourcesToFolder(workingDirectory);
        ModifyDocumentAndSave(workingDirectory, content, fontName);

        System.IO.Compression.ZipFile.CreateFromDirectory(workingDirectory, destination);
        System.IO.Directory.Delete(workingDirectory, true);
    }

    /// <summary>
    /// Copies the blank.docx contents that are embedded into this Assembly.
    /// </summary>
    private static void CopyEmbeddedResourcesToFolder(Directory workingDirectory)
    {
        foreach (var resourceName in _assembly.GetManifestResourceNames())
        {
            // Only resources under the blank prefix are copied, matched ordinally; any other
            // embedded resource is ignored.
            if (resourceName.StartsWith("Lornetec.Docx.Processor.Resources.blank", StringComparison.Ordinal))
            {
                var destination = GetPathFromMangledResourceName(workingDirectory, resourceName).EnsureWritable();

                using var inputStream = _assembly.GetManifestResourceStream(resourceName);
                using FileStream outputStream = new(destination, System.IO.FileMode.Create, System.IO.FileAccess.Write);

                inputStream.CopyTo(outputStream);
            }
        }
    }

    /// <summary>
    /// Using the copied blank.docx contents from <see cref="CopyEmbeddedResourcesToFolder"/>, replace the text contents with the provided one.
    /// </summary>
    private static void ModifyDocumentAndSave(Directory workingDirectory, string content, string fontName)
    {
        var documentFile = workingDirectory / "word/document.xml";
        var document = XDocument.Load(documentFile);

        var lines = GetContentAsElements(content, fontName);

        // AddFirst puts the new paragraphs before the template body's existing children, so those
        // children stay after the text.
        document.Root.Element(XNames.W.body).AddFirst(lines.ToArray());

        // Truncate empties the existing file first, so no bytes from the template XML are left
        // after the new content.
        using var fileWriteStream = new FileStream(documentFile, System.IO.FileMode.Truncate, System.IO.FileAccess.Write);
        using var xmlWriter = XmlWriter.Create(fileWriteStream);

        document.Save(xmlWriter);
    }

    /// <summary>
    /// Converts a mangled resource name as part of a ManifestResourceStream back into a valid relative path.
    /// </summary>
    private static FilePath GetPathFromMangledResourceName(Directory workingDirectory, string mangledName)
    {
        // Example: "Lornetec.Docx.Processor.Resources.blank.word.document.xml" becomes
        // "word.document.xml". The last dot splits it into "word.document" and ".xml", which gives
        // "word/document.xml". A name with no dot after the prefix gives -1, and the slice throws.
        var sanitizedName = mangledName["Lornetec.Docx.Processor.Resources.blank.".Length..];

        var lastDotIndex = sanitizedName.LastIndexOf('.');

        var path = sanitizedName[..lastDotIndex]
            .Replace('.', Path.DirectorySeparatorChar);

        var extension = sanitizedName[lastDotIndex..];

        var pathWithExtension = path + extension;

        return workingDirectory / pathWithExtension;
    }

    private static IEnumerable<XElement> GetContentAsElements(string content, string fontName)
    {
        // Invalid characters are stripped before the split, so they never reach an XElement, which
        // would reject them when written.
        content = RemoveInvalidXmlCharacters(content);
        var runProperties = GetRunWithFont(fontName);

        // Example: "a\n\tb" gives two w:p elements, one for "a" and one for "\tb", and both runs
        // use the same rPr.
        return content.SplitOn(c => c is '\n').Select(text =>
        new XElement(
            XNames.W.p, RunOfText(text.StringConcat(), runProperties)));
    }

    /// <summary>
    /// Drops characters that are not allowed in XML, keeping well-formed surrogate pairs.
    /// </summary>
    private static string RemoveInvalidXmlCharacters(string text)
    {
        var builder = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            // A high surrogate followed by a low one is kept as a pair, and i skips the second
            // half. A lone surrogate fails IsXmlChar and is dropped.
            if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                builder.Append(c).Append(text[i + 1]);
                i++;
            }
            else if (XmlConvert.IsXmlChar(c))
            {
                builder.Append(c);
            }
        }

        return builder.ToString();
    }

    private static IReadOnlyXElement GetRunWithFont(string fontName)
    {
        return new XElement(XNames.W.rPr, new XElement(XNames.W.rFonts,
            new XAttribute(XNames.W.ascii, fontName),
            new XAttribute(XNames.W.hAnsi, fontName),
            new XAttribute(XNames.W.cs,    fontName)));
    }

    private static IReadOnlyXElement RunOfText(string text, IReadOnlyXElement runPropertyDefinition)
    {
        return new XElement(XNames.W.r, runPropertyDefinition, (RunInnerElements(text)).ToArray());
    }

    private static IEnumerable<IReadOnlyXElement> RunInnerElements(string text)
    {
        // Example: "a\t\tb" splits into "a", "\t\t" and "b". This yields a w:t for "a", two w:tab
        // elements, then a w:t for "b".
        var splitByNewTab = text.SplitOnChange(c => c == '\t');
        foreach (var tabPath in splitByNewTab)
        {
            if (tabPath[0] != '\t')
            {
                // The xml:space preserve attribute keeps leading and trailing spaces in the text
                // instead of letting readers trim them.
                yield return new XElement(XNames.W.t,
                    XNames.XML.PreserveWhitespaceAttr(),
                    tabPath.StringConcat());

                continue;
            }

            for (var i = 0; i < tabPath.Count; ++i)
            {
                yield return new XElement(XNames.W.tab);
            }
        }

    }
}
