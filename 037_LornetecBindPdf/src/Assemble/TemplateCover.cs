using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Builds a bundle's cover from a client's Word template. The template is checked, its body is cut down to the cover section, and its tokens are filled in the body, headers and footers by rewriting the package's XML parts; every other part is copied across unchanged.
/// </summary>
internal static partial class TemplateCover
{
    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>Checks the submitted template against the paper size and returns the checked copy with its Normal font; a refused template throws.</summary>
    public static (byte[] Bytes, TemplateNormalFont Normal) Checked(WordTemplateFile template, PaperSize paper, string workDir)
    {
        using var filled = new MemoryStream();
        var check = WordTemplate.Check(
            StoredFile.ReadAllBytes(template.Path),
            paper,
            filled,
            Lornetec.Utilities.NetStandard.Files.TempFileFactory.ForCustomDir(Path.GetFullPath(workDir)));

        if (!check.Accepted)
        {
            throw new InvalidOperationException("word template refused: " + string.Join("; ", check.Refused.Select(i => $"{i.Code} in {i.Part} ({i.Detail})")));
        }

        return (filled.ToArray(), check.Normal);
    }

    /// <summary>The template with everything after the cover section cut away and its tokens filled in the body, headers and footers. When placeholders are given, empty fields show their placeholder text in the grey PlaceholderText style.</summary>
    public static byte[] Cover(byte[] template, CoverDetails cover, FrontMatterLabels labels, IReadOnlyDictionary<string, string>? placeholders = null)
    {
        var parts = Unpack(template);
        var document = Load(parts["word/document.xml"]);
        var body = document.Root!.Element(W + "body")!;
        Cut(body);

        var skeleton = placeholders != null;
        var values = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["bundleTitle"] = Filled(CoverField.BundleTitle, "bundleTitle", cover.BundleTitle),
            ["caseTitle"] = Filled(CoverField.CaseTitle, "caseTitle", cover.CaseTitle),
            ["caseNumber"] = Filled(CoverField.CaseNumber, "caseNumber", cover.CaseNumber),
            ["court"] = Filled(CoverField.Court, "court", cover.Court),
            ["hearing"] = Filled(CoverField.Hearing, "hearing", cover.Hearing),
            ["preparedBy"] = Filled(CoverField.PreparedBy, "preparedBy", cover.PreparedBy),
            ["date"] = "",
        };

        foreach (var label in Fields(template).Select(Label).OfType<string>())
        {
            var value = cover.Custom.GetValueOrDefault(label, "");
            // In skeleton mode an empty custom field shows its label in brackets, e.g.
            // "[Claimant]" for label "Claimant".
            values["field:" + label] = skeleton && string.IsNullOrWhiteSpace(value) ? Placeholder("[" + label + "]") : value;
        }

        IReadOnlyList<CoverParty> parties = cover.Fields.Contains(CoverField.Parties)
            ? cover.Parties.Count > 0 ? cover.Parties : (Labelled("parties") is { } first ? new[] { new CoverParty(first, "") } : [])
            : [];

        values["label:between"] = parties.Count > 0 ? labels.Between : "";
        // In skeleton mode this may be a placeholder, so the label shows too.
        values["label:preparedBy"] = values["preparedBy"].Length > 0 ? labels.PreparedBy : "";

        string? Labelled(string id) => placeholders?.GetValueOrDefault(id) is { Length: > 0 } text ? Placeholder(text) : null;

        // A field not chosen for the cover is blank; a chosen but blank one shows its placeholder
        // when there is one and otherwise stays as given.
        string Filled(CoverField field, string id, string value)
            => cover.Fields.Contains(field) ? string.IsNullOrWhiteSpace(value) ? Labelled(id) ?? value : value : "";

        void Fill(XElement part)
        {
            TemplateTokens.Fill(part, values);
            TemplateTokens.RepeatParties(part, parties, labels.PartiesJoiner);

            if (skeleton)
            {
                // This runs after filling, since the marks come from the filled values.
                MarkPlaceholders(part);
            }
        }

        Fill(body);

        parts["word/document.xml"] = Save(document);

        // Styles change only in skeleton mode, and only when the package has a styles part.
        if (skeleton && parts.TryGetValue("word/styles.xml", out var styles))
        {
            parts["word/styles.xml"] = Styled(styles);
        }

        // Tokens stand inside headers and footers as well as the body.
        foreach (var name in parts.Keys.Where(p => PartName().IsMatch(p)).ToList())
        {
            var part = Load(parts[name]);
            Fill(part.Root!);
            parts[name] = Save(part);
        }

        return Pack(parts);
    }

    /// <summary>
    /// This matches "header.xml", "header2.xml", "footer1.xml" and the like, in any case.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^word/(header|footer)\\d*\\.xml$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial Regex PartName();

    /// <summary>A run with a copy of the given run properties; a placeholder run carries the PlaceholderText character style in place of its own.</summary>
    private static XElement Run(XElement? runProperties, bool placeholder, params object[] content)
    {
        // Each run gets its own copy, because one source rPr feeds several new runs.
        var properties = runProperties == null ? new XElement(W + "rPr") : new XElement(runProperties);
        if (placeholder)
        {
            properties.Elements(W + "rStyle").Remove();
            // rStyle is put first, as WordprocessingML puts it first among run properties.
            properties.AddFirst(new XElement(W + "rStyle", new XAttribute(W + "val", "PlaceholderText")));
        }

        return new XElement(W + "r", properties, content);
    }

    /// <summary>Cuts everything after the last paragraph that carries section properties and moves those properties to the end of the body, so the cover keeps a defined section.</summary>
    internal static void Cut(XElement body)
    {
        // The last paragraph whose own properties hold a sectPr ends the cover section; if no
        // paragraph has one, the body is left whole.
        var paragraph = body.Descendants(W + "p").LastOrDefault(p => p.Element(W + "pPr")?.Element(W + "sectPr") is not null);
        if (paragraph is not null)
        {
            // Walking from that paragraph up to the body and removing each level's later siblings
            // removes everything after it, the body's own final sectPr included.
            foreach (var later in paragraph.AncestorsAndSelf().TakeWhile(a => !ReferenceEquals(a, body)).ToList())
            {
                later.ElementsAfterSelf().Remove();
            }

            var sectionProperties = paragraph.Element(W + "pPr")!.Element(W + "sectPr")!;
            sectionProperties.Remove();
            // The moved sectPr becomes the body's closing section properties, so the cut cover
            // still has one.
            body.Add(sectionProperties);
        }
    }

    /// <summary>The token ids of the cut template, headers first, then the body, then footers, parts in ordinal name order, without the date. Each id is listed once; a field that appears anywhere in its "field!:" form is listed in that form.</summary>
    public static IReadOnlyList<string> Fields(byte[] template)
    {
        var parts = Unpack(template);

        var body = Load(parts["word/document.xml"]).Root!.Element(W + "body")!;
        Cut(body);
        var inventory = Parts("header").Append(body).Concat(Parts("footer")).SelectMany(TemplateTokens.Ids).Where(id => id != "date").ToList();

        var claimed = inventory.Where(id => id.StartsWith("field!:", StringComparison.Ordinal)).Select(Retyped).ToHashSet(StringComparer.Ordinal);
        var fields = new List<string>();
        // Ids are compared in "field:" form, so each label appears once at its first position and
        // then takes the "field!:" form if it was seen so anywhere; ["field:A", "field!:A"] gives
        // ["field!:A"].
        fields.AddRange(inventory.Select(Retyped).Distinct().Select(id => claimed.Contains(id) ? "field!:" + id["field:".Length..] : id));
        return fields;

        string Retyped(string a) => a.StartsWith("field!:", StringComparison.Ordinal) ? "field:" + a["field!:".Length..] : a;
        IEnumerable<XElement> Parts(string kind)
            => parts.Keys.Where(p => PartName().Match(p) is { Success: true } m && m.Groups[1].Value.Equals(kind, StringComparison.OrdinalIgnoreCase)).Order(StringComparer.Ordinal).Select(p => Load(parts[p]).Root!);
    }

    /// <summary>The custom field label carried by a "field:" or "field!:" id, else null.</summary>
    public static string? Label(string id)
        => id.StartsWith("field:", StringComparison.Ordinal) ? id["field:".Length..] : id.StartsWith("field!:", StringComparison.Ordinal) ? id["field!:".Length..] : null;

    /// <summary>Wraps text in the private-use marks U+E000 and U+E001 that flag placeholder text.</summary>
    internal static string Placeholder(string a) => "\uE000" + a + "\uE001";

    /// <summary>Splits each run holding marked placeholder text into one run per segment; marked segments lose their marks and take the PlaceholderText style, and the run's other content stays in plain runs before and after.</summary>
    private static void MarkPlaceholders(XElement part)
    {
        // The matches are listed first because each run is replaced while walking.
        foreach (var t in part.Descendants(W + "t").Where(t => t.Value.Contains('\uE000')).ToList())
        {
            var old = t.Parent!;
            var properties = old.Element(W + "rPr");
            // The capturing group makes Split keep each marked segment; Split yields empty strings
            // around adjacent or edge matches, and these are dropped.
            var runs = Regex.Split(t.Value, "(\uE000[^\uE001]*\uE001)")
                .Where(static s => s.Length > 0)
                .Select(s => s[0] == Placeholder("")[0] ? Run(properties, true, Text(s[1..^1])) : Run(properties, false, Text(s)))
                .ToList();
            // The rPr is left out because every new run gets its own copy of it; tabs, breaks and
            // other content keep their place before or after the text.
            var before = t.ElementsBeforeSelf().Where(e => e.Name != W + "rPr").ToList();
            var after = t.ElementsAfterSelf().ToList();
            var replacement = new List<XElement>();
            if (before.Count > 0)
            {
                replacement.Add(Run(properties, false, before));
            }

            replacement.AddRange(runs);
            if (after.Count > 0)
            {
                replacement.Add(Run(properties, false, after));
            }

            old.ReplaceWith(replacement);
        }
    }

    /// <summary>
    /// Preserve keeps leading and trailing spaces, which split text segments often have.
    /// </summary>
    internal static XElement Text(string value) => new(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), value);

    /// <summary>Adds a grey PlaceholderText character style unless the styles part already has one.</summary>
    private static byte[] Styled(byte[] stylePart)
    {
        var styles = Load(stylePart);
        // If the style is already there, the original bytes come back untouched.
        if (styles.Root!.Elements(W + "style").Any(s => (string?)s.Attribute(W + "styleId") is "PlaceholderText"))
        {
            return stylePart;
        }

        styles.Root.Add(new XElement(W + "style",
            new XAttribute(W + "type", "character"),
            new XAttribute(W + "styleId", "PlaceholderText"),
            new XElement(W + "name", new XAttribute(W + "val", "Placeholder Text")),
            new XElement(W + "semiHidden"),
            new XElement(W + "rPr", new XElement(W + "color", new XAttribute(W + "val", "808080")))));
        return Save(styles);
    }

    private static XDocument Load(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes, false);
        // A part that declares a DTD fails to load instead of having it processed.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using var reader = XmlReader.Create(stream, settings);
        return XDocument.Load(reader);
    }

    private static byte[] Save(XDocument document)
    {
        using var stream = new MemoryStream();
        // No indentation is added, so no whitespace appears between elements.
        document.Save(stream, SaveOptions.DisableFormatting);
        return stream.ToArray();
    }

    private static Dictionary<string, byte[]> Unpack(byte[] template)
    {
        var map = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        using var archive = new ZipArchive(new MemoryStream(template, false), ZipArchiveMode.Read);
        // Directory entries have no content and are skipped.
        foreach (var entry in archive.Entries.Where(e => !e.FullName.EndsWith('/')))
        {
            using var copy = new MemoryStream();
            using (var source = entry.Open())
            {
                source.CopyTo(copy);
            }

            map[entry.FullName] = copy.ToArray();
        }

        return map;
    }

    private static byte[] Pack(Dictionary<string, byte[]> parts) => DocxPackage.Write(parts, System.IO.Compression.CompressionLevel.Fastest);
}
