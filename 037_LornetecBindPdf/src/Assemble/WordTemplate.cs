using System;

using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using System.Xml;
using System.Xml.Linq;
using Lornetec.Docx.Layout;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Utilities.NetStandard.Files;

using SkiaSharp;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>The Bind template inspector - what a customer's Word template may, and may not, carry.</summary>
/// <remarks>
/// An <i>error</i> is something Bind's fill would change, or something a signer would see that the cover page does
/// not account for; a <i>warning</i> is something the document should not carry but the fill does not change.
/// Personal parts, settings and image metadata are removed, and a template without errors is stored cleaned.
/// </remarks>
public static partial class WordTemplate
{
    /// <summary>VML's Office namespace, where an embedded OLE object shows.</summary>
    static readonly XNamespace O = "urn:schemas-microsoft-com:office:office";

    /// <summary>WordprocessingML.</summary>
    static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>Word's own fields: a date that moves, a page number.</summary>
    static readonly HashSet<string> DynamicFields = ["dayLong", "dayShort", "monthLong", "monthShort", "pgNum", "yearLong", "yearShort"];
    /// <summary>The change records that say what somebody still owes the other party.</summary>
    static readonly HashSet<string> TrackedChanges = ["ins", "del", "moveFrom", "moveTo", "moveFromRangeStart", "moveToRangeStart", "cellIns", "cellDel", "cellMerge", "numberingChange", "tblGridChange"];
    /// <summary>The marks a comment leaves in the text.</summary>
    static readonly HashSet<string> Comments = ["commentRangeStart", "commentRangeEnd", "commentReference"];
    /// <summary>OLE objects, embedded documents, and the one thing that runs one.</summary>
    static readonly HashSet<string> OLE = ["object", "altChunk", "control"];
    /// <summary>The parts an OLE object takes.</summary>
    static readonly HashSet<string> OLEParts = ["oleObject", "package", "control", "aFChunk", "activeXControlBinary"];
    /// <summary>A run's own fonts, by what they are for.</summary>
    static readonly string[] RunFonts = ["ascii", "hAnsi", "cs", "eastAsia"];
    /// <summary>The toggles that hide text.</summary>
    static readonly HashSet<string> Hidden = ["vanish", "specVanish", "webHidden"];
    /// <summary>The styles Bind puts in itself; any other "Bind ..." style is not Bind's.</summary>
    static readonly HashSet<string> Swept = new(["Bind Index Heading", "Bind Index Header Row", "Bind Index Section", "Bind Index Section 2", "Bind Index Entry"], StringComparer.Ordinal);
    /// <summary>A relationship - where a part points.</summary>
    static readonly XNamespace R = "http://schemas.openxmlformats.org/package/2006/relationships";
    /// <summary>[Content_Types].xml.</summary>
    static readonly XNamespace CT = "http://schemas.openxmlformats.org/package/2006/content-types";
    /// <summary>The extensions that make a part an image.</summary>
    static readonly HashSet<string> ImageExtensions = [".png", ".jpg", ".jpeg", ".jpe", ".gif", ".bmp", ".dib", ".tif", ".tiff", ".emf", ".wmf", ".emz", ".wmz", ".svg", ".webp", ".ico", ".jxr", ".wdp"];
    /// <summary>DrawingML, where a theme names its fonts.</summary>
    static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
    /// <summary>Printable ASCII and the en dash, the characters a normal font is measured on.</summary>
    static readonly int[] MeasuredCodePoints = [.. Enumerable.Range(32, 95), 8211];

    /// <summary>The errors: what Bind's fill would change, or what a signer would see that the cover page does not account for.</summary>
    static void Admit(Dictionary<string, byte[]> parts, Dictionary<string, XDocument> xml, PaperSize paper, List<TemplateIssue> errors)
    {
        foreach (var name in parts.Keys.Where(p => p.EndsWith("vbaProject.bin", StringComparison.OrdinalIgnoreCase) || p.EndsWith("vbaData.xml", StringComparison.OrdinalIgnoreCase)))
        {
            err("macro", name, "macro project", ref errors);
        }
        // A content type containing "macroEnabled" is an error even when no project part exists.
        if (xml.GetValueOrDefault("[Content_Types].xml") is { } content && content.Root!.Elements().Any(e => ((string?)e.Attribute("ContentType"))?.Contains("macroEnabled", StringComparison.OrdinalIgnoreCase) == true))
        {
            err("macro", "[Content_Types].xml", "macro-enabled document", ref errors);
        }

        // This matches comments.xml and companions such as commentsExtended.xml; names with digits
        // do not match.
        foreach (var name in parts.Keys.Where(p => Regex.IsMatch(p, @"^word/comments[A-Za-z]*\.xml$", RegexOptions.IgnoreCase)))
        {
            err("comment", name, "comments part", ref errors);
        }
        foreach (var name in parts.Keys.Where(p => p.StartsWith("word/embeddings/", StringComparison.OrdinalIgnoreCase) || p.StartsWith("word/activeX/", StringComparison.OrdinalIgnoreCase)))
        {
            err("embeddedObject", name, "embedded object", ref errors);
        }
        foreach (var name in MediaParts(parts, xml).Where(p => MediaKind(p) is null))
        {
            err("imageFormat", name, $"{Path.GetExtension(name).TrimStart('.').ToUpperInvariant()} image (PNG or JPEG only)", ref errors);
        }

        // Relationships of parts that Clean will remove are not judged.
        foreach (var (owner, doc) in xml.Where(p => p.Key.EndsWith(".rels", StringComparison.OrdinalIgnoreCase) && !Stripped(p.Key)))
        {
            foreach (var relationship in doc.Root!.Elements(R + "Relationship"))
            {
                // This is the last segment of the Type URI: ".../relationships/oleObject" gives
                // "oleObject". A missing Type gives "".
                var kind = (((string?)relationship.Attribute("Type")) ?? "").Split('/').Last();
                // Every external target is an error, hyperlinks included.
                if ((string?)relationship.Attribute("TargetMode") == "External")
                {
                    err("externalLink", owner, kind + " " + (string?)relationship.Attribute("Target"), ref errors);
                }
                else if (OLEParts.Contains(kind))
                {
                    err("embeddedObject", owner, kind + " " + (string?)relationship.Attribute("Target"), ref errors);
                }
            }
        }

        var styles = new Styles(xml.GetValueOrDefault("word/styles.xml"));
        // The prefix test ignores case but the list is matched exactly, so "BIND Index Entry" is
        // reported.
        foreach (var bind in styles.Names.Where(name => name.StartsWith("Bind ", StringComparison.OrdinalIgnoreCase) && !Swept.Contains(name)))
        {
            err("bindStyle", "word/styles.xml", $"style '{bind}' (Bind's are {string.Join(", ", Swept)})", ref errors);
        }

        foreach (var (name, doc) in Story(xml))
        {
            // This matches header.xml, header1.xml, footer12.xml and the like.
            var part = Regex.IsMatch(name, @"^word/(header|footer)\d*\.xml$", RegexOptions.IgnoreCase);

            // There is one issue per element kind per part, carrying its count, e.g. "w:ins ×3".
            foreach (var group in doc.Descendants().Where(e => e.Name.Namespace == W).GroupBy(e => e.Name.LocalName))
            {
                // Any element ending in PrChange (rPrChange, pPrChange, sectPrChange and so on) is
                // a recorded formatting change.
                if (TrackedChanges.Contains(group.Key) || group.Key.EndsWith("PrChange", StringComparison.Ordinal))
                {
                    err("trackedChange", name, $"w:{group.Key} ×{group.Count()}", ref errors);
                }
                else if (Comments.Contains(group.Key))
                {
                    err("comment", name, $"w:{group.Key} ×{group.Count()}", ref errors);
                }
                else if (OLE.Contains(group.Key))
                {
                    err("embeddedObject", name, $"w:{group.Key} ×{group.Count()}", ref errors);
                }
                else if (DynamicFields.Contains(group.Key))
                {
                    err("field", name, $"w:{group.Key} ×{group.Count()}", ref errors);
                }
                else if (group.Key is "dataBinding" or "customXml")
                {
                    err("dataBinding", name, $"w:{group.Key} ×{group.Count()}", ref errors);
                }
            }
            if (doc.Descendants(O + "OLEObject").Any())
            {
                err("embeddedObject", name, "o:OLEObject", ref errors);
            }

            // Every field, whatever its name, is an error; each name is reported once per part.
            foreach (var field in Fields(doc).Distinct())
            {
                err("field", name, field, ref errors);
            }

            // A run is hidden by its own toggle, or else by the styles it sits in and the document defaults.
            foreach (var field in HiddenText(doc, styles))
            {
                err("hiddenText", name, field, ref errors);
            }

            // Only the document body, its headers and its footers are filled; a token anywhere else stays as typed.
            var fills = part || name.Equals("word/document.xml", StringComparison.OrdinalIgnoreCase);

            foreach (var token in TokensPerPart(doc).Distinct())
            {
                // Outside a filled part even a known token is reported, since nothing replaces it.
                if (!fills || !TemplateTokens.IsKnown(token))
                {
                    err("unknownToken", name, fills ? token : token + " (only the document body, headers and footers are filled)", ref errors);
                }
            }

            if (fills)
            {
                // {partyRole} only means something in a parties paragraph.
                if (doc.Descendants(W + "p").Select(ParagraphText).Any(t => t.Contains("{partyRole}", StringComparison.Ordinal) && !TemplateTokens.IsPartiesParagraph(t)))
                {
                    err("unknownToken", name, "{partyRole} (only in a parties paragraph, with {partyName})", ref errors);
                }
            }
        }

        // A section on another paper than the pack's.
        foreach (var section in xml["word/document.xml"].Descendants(W + "sectPr"))
        {
            // Every section is checked: the body's last one and each break carried in a paragraph.
            if (PaperReject(section, paper) is { } gone)
            {
                err("paperSize", "word/document.xml", gone, ref errors);
            }
        }

        static void err(string code, string part, string detail, ref List<TemplateIssue> issues) => issues.Add(new TemplateIssue(code, part, detail));
    }

    /// <summary>The name of every field in a document, simple or complex, upper-cased.</summary>
    static IEnumerable<string> Fields(XDocument doc)
    {
        // A stack, because complex fields nest. Instruction text goes to the innermost open field,
        // and an inner field is reported before the one around it.
        var open = new Stack<StringBuilder>();

        foreach (var element in doc.Descendants().Where(e => e.Name == W + "fldSimple" || e.Name == W + "fldChar" || e.Name == W + "instrText"))
        {
            if (element.Name == W + "fldSimple")
            {
                yield return FieldName((string?)element.Attribute(W + "instr") ?? "");
            }
            else if (element.Name == W + "instrText")
            {
                if (open.TryPeek(out var instruction))
                {
                    instruction.Append(element.Value);
                }
            }
            else if ((string?)element.Attribute(W + "fldCharType") == "begin")
            {
                open.Push(new StringBuilder());
            }
            else if ((string?)element.Attribute(W + "fldCharType") == "end" && open.TryPop(out var closed))
            {
                yield return FieldName(closed.ToString());
            }
        }

        // Fields still open at the end of the part are reported too.
        while (open.TryPop(out var unclosed))
        {
            yield return FieldName(unclosed.ToString());
        }
    }

    /// <summary>A field instruction's first word.</summary>
    static string FieldName(string instruction)
    {
        // A null separator splits on whitespace into at most two pieces, since only the first word
        // is kept. A blank instruction gives "(empty field)".
        var words = instruction.Trim().Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries);
        return words.Length >= 1 ? words[0].ToUpperInvariant() : "(empty field)";
    }

    /// <summary>Paragraph marks and runs that are formatted to be hidden.</summary>
    static IEnumerable<string> HiddenText(XDocument doc, Styles styles)
    {
        foreach (var paragraph in doc.Descendants(W + "p"))
        {
            if (Styles.HiddenToggle(paragraph.Element(W + "pPr")?.Element(W + "rPr")) ?? false)
            {
                // Only the mark's own properties are read here, not its paragraph style.
                yield return "hidden paragraph mark";
            }

            foreach (var run in Runs(paragraph).Where(styles.IsHidden))
            {
                yield return "hidden run '" + Clip(RunText(run)) + "'";
            }
        }
    }

    /// <summary>A paragraph's own runs, not those of a paragraph nested in it.</summary>
    static IEnumerable<XElement> Runs(XElement paragraph) => paragraph.Elements().SelectMany(e => e.Name == W + "r"
        ? [e]
        : e.Descendants(W + "r").Where(r => r.Ancestors(W + "p").First() == paragraph));

    /// <summary>
    /// Only w:t counts; tabs, breaks and deleted text add nothing.
    /// </summary>
    static string RunText(XElement run) => string.Concat(run.Elements(W + "t").Select(t => t.Value));

    /// <summary>Text in the page's own colour, on no shading or highlight of another.</summary>
    static IEnumerable<string> InvisibleText(XDocument doc, Styles styles, string background)
    {
        foreach (var paragraph in doc.Descendants(W + "p"))
        {
            // Runs holding only whitespace are skipped.
            foreach (var run in Runs(paragraph).Where(r => RunText(r).Trim().Length > 0))
            {
                var properties = new[] { run.Element(W + "rPr"), paragraph.Element(W + "pPr") }
                    .Concat(run.Ancestors(W + "tc").Select(tc => tc.Element(W + "tcPr")))
                    .Concat(run.Ancestors(W + "tbl").Select(t => t.Element(W + "tblPr")));

                // Colours compare as text ignoring case, so a run whose colour resolves to
                // nothing, or to "auto", never matches a hex page. Shading or highlight on the
                // run, its paragraph, any enclosing cell or any enclosing table makes the text
                // visible.
                if (background.Equals(styles.Colour(run), StringComparison.OrdinalIgnoreCase)
                    && !properties.Any(pr => Shows((string?)pr?.Element(W + "shd")?.Attribute(W + "fill"), background) || Shows((string?)pr?.Element(W + "highlight")?.Attribute(W + "val"), background)))
                {
                    yield return "'" + Clip(RunText(run)) + "' in the page's colour";
                }
            }
        }
    }

    /// <summary>Whether a fill or highlight is set and differs from the page.</summary>
    static bool Shows(string? fill, string background) =>
        fill != null && !fill.Equals("auto", StringComparison.OrdinalIgnoreCase) && !fill.Equals("none", StringComparison.OrdinalIgnoreCase) && !fill.Equals(background, StringComparison.OrdinalIgnoreCase);

    static string Clip(string text) => text.Length > 40 ? text.Substring(0, 40) + "…" : text;

    /// <summary>
    /// Tokens are matched on a paragraph's joined text, so a token split over several runs is still
    /// found. One broken across paragraphs is not.
    /// </summary>
    static IEnumerable<string> TokensPerPart(XDocument doc) =>
        doc.Descendants(W + "p").SelectMany(p => LeftoverToken().Matches(ParagraphText(p)).Select(m => m.Value));

    /// <summary>A paragraph's text, without that of a paragraph nested in it.</summary>
    static string ParagraphText(XElement paragraph) =>
        string.Concat(paragraph.Descendants(W + "t").Where(t => t.Ancestors(W + "p").First() == paragraph).Select(t => t.Value));

    /// <summary>
    /// There is no nesting: "{a{b}" is one match, running from the first brace to the first closing
    /// one.
    /// </summary>
    [GeneratedRegex(@"\{[^}]*\}")]
    internal static partial Regex LeftoverToken();

    /// <summary>Why a section's page is not the pack's paper, within 30 twips; null when it is.</summary>
    static string? PaperReject(XElement section, PaperSize paper)
    {
        var size = section.Element(W + "pgSz");
        // A missing or non-integer size falls back to 12240 × 15840 twips, which is 612 × 792 pt.
        var wide = Twips(size?.Attribute(W + "w")) ?? 12240;
        var tall = Twips(size?.Attribute(W + "h")) ?? 15840;

        var paperWide = (int)Math.Round(paper.Width * 20d);
        var paperTall = (int)Math.Round(paper.Height * 20d);

        // Paper is in points and pages in twips (1/20 pt), so 30 twips is 1.5 pt. A pack of 595.3
        // × 841.9 pt is 11906 × 16838 twips.
        return Math.Abs(wide - paperWide) > 30 || Math.Abs(tall - paperTall) > 30
            ? $"page {wide / 20d:0.#} × {tall / 20d:0.#} pt, the pack's paper is {paper.Width:0.#} × {paper.Height:0.#} pt"
            : null;
    }

    static int? Twips(XAttribute? attribute) => int.TryParse((string?)attribute, out var value) ? value : null;

    /// <summary>The warnings: fonts this machine lacks, a page with little room for body text, text in the page's own colour.</summary>
    static void AdmitWarnings(Dictionary<string, XDocument> xml, List<TemplateIssue> cautions)
    {
        var installed = new HashSet<string>(SKFontManager.Default.FontFamilies, StringComparer.OrdinalIgnoreCase);

        // A font a run names that this machine does not have, reported once per face.
        foreach (var (part, font) in Story(xml)
            .SelectMany(p => p.Doc.Descendants(W + "rFonts").Select(rFonts => (p.Name, rFonts)))
            .SelectMany(x => RunFonts.Select(a => (x.Name, font: (string?)x.rFonts.Attribute(W + a))))
            .Where(x => !string.IsNullOrEmpty(x.font) && !installed.Contains(x.font!))
            .DistinctBy(x => x.font, StringComparer.OrdinalIgnoreCase))
        {
            // There is one warning per face, ignoring case, attributed to the first part in
            // ordinal order. styles.xml is a story part, so a font named only by a style counts
            // too.
            cautions.Add(new TemplateIssue("missingFont", part, font!));
        }

        // A page whose top and bottom margins leave less than a third of it for body text.
        foreach (var section in xml["word/document.xml"].Descendants(W + "sectPr"))
        {
            var page = Twips(section.Element(W + "pgSz")?.Attribute(W + "h")) ?? 15840;
            var margins = section.Element(W + "pgMar");
            // Absolute values make a negative margin take room by its size. A missing margin
            // counts as 1440 twips (72 pt).
            var body = page - Math.Abs(Twips(margins?.Attribute(W + "top")) ?? 1440) - Math.Abs(Twips(margins?.Attribute(W + "bottom")) ?? 1440);

            // This is the one-third test in integers. A 15840-twip page warns when body text gets
            // under 5280 twips, i.e. when the margins together exceed 10560.
            if (body * 3 < page)
            {
                cautions.Add(new TemplateIssue("shortBody", "word/document.xml", $"{body / 20d:0.#} pt of a {page / 20d:0.#} pt page left for body text"));
            }
        }

        // A run a reader would not see against the page.
        var styles = new Styles(xml.GetValueOrDefault("word/styles.xml"));
        // With no w:background the page is taken as FFFFFF.
        var background = (string?)xml["word/document.xml"].Root?.Element(W + "background")?.Attribute(W + "color") ?? "FFFFFF";
        foreach (var (part, doc) in Story(xml))
        {
            foreach (var text in InvisibleText(doc, styles, background))
            {
                cautions.Add(new TemplateIssue("invisibleText", part, text));
            }
        }
    }

    /// <summary>How many pages a checked template's cover takes, filled with nothing.</summary>
    public static int CoverPages(byte[] checkedDocx) =>
        new LayoutPipeline(null, null, null)
            .Layout(new MemoryStream(TemplateCover.Cover(checkedDocx, new CoverDetails("", "", "", [], "", "", ""), new FrontMatterLabels(), null)), null)
            .Pages.Count;

    /// <summary>Checks a template, and stores it cleaned when it has no errors and a stream is given.</summary>
    public static TemplateCheck Check(byte[] docx, PaperSize paper, Stream? stored, ITempFileFactory temps)
    {
        Dictionary<string, byte[]> parts;
        Dictionary<string, XDocument> xml;
        try
        {
            (parts, xml) = Read(docx);
        }
        catch (Exception e) when (e is InvalidDataException or XmlException)
        {
            // Only a bad zip or bad XML, including a DTD that Read refuses, becomes an issue;
            // other exceptions propagate.
            return new TemplateCheck([new TemplateIssue("unreadable", "", e.Message)], []);
        }

        // Admit and AdmitWarnings index word/document.xml directly, which this check allows.
        if (!xml.ContainsKey("word/document.xml"))
        {
            return new TemplateCheck([new TemplateIssue("unreadable", "", "no word/document.xml")], []);
        }

        var errors = new List<TemplateIssue>();
        var cautions = new List<TemplateIssue>();
        // The checks read the package as given. Clean then strips it and may add image errors, so
        // the store decision below must come after Clean.
        Admit(parts, xml, paper, errors);
        AdmitWarnings(xml, cautions);
        cautions.AddRange(Clean(parts, xml, temps, errors));

        // This count includes the image errors Clean added; any error keeps the template from
        // being stored.
        if (errors.Count == 0 && stored is not null)
        {
            Store(parts, xml, stored);
        }

        return new TemplateCheck(errors, cautions)
        {
            Normal = NormalFont(xml),
            Fields = errors.Count != 0 ? [] : TemplateCover.Fields(docx),
        };
    }

    /// <summary>Every part of the package, and the XML ones parsed without DTDs.</summary>
    static (Dictionary<string, byte[]> Parts, Dictionary<string, XDocument> Xml) Read(byte[] docx)
    {
        // Part names compare ignoring case. Of two entries differing only by case, the later one
        // is kept.
        var parts = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        var xml = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);

        using var zip = new ZipArchive(new MemoryStream(docx, false), ZipArchiveMode.Read);
        // A DOCTYPE makes the reader throw XmlException, which Check reports as unreadable.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

        foreach (var entry in zip.Entries.Where(e => !e.FullName.EndsWith('/')))
        {
            using var buffer = new MemoryStream();
            using (var stream = entry.Open())
            {
                stream.CopyTo(buffer);
            }
            // Raw bytes are kept for every part. Store writes an XML part from its XDocument
            // instead.
            parts[entry.FullName] = buffer.ToArray();

            if (IsXml(entry.FullName))
            {
                using var reader = XmlReader.Create(new MemoryStream(parts[entry.FullName], false), settings);
                xml[entry.FullName] = XDocument.Load(reader);
            }
        }

        return (parts, xml);
    }

    static bool IsXml(string part) =>
        part.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || part.EndsWith(".rels", StringComparison.OrdinalIgnoreCase);

    /// <summary>The parts that carry personal information and are removed: document properties, people, the glossary, custom XML.</summary>
    static bool Stripped(string part) =>
        part.StartsWith("docProps/", StringComparison.OrdinalIgnoreCase)
        || part.Equals("word/people.xml", StringComparison.OrdinalIgnoreCase)
        || part.StartsWith("word/glossary/", StringComparison.OrdinalIgnoreCase)
        || part.StartsWith("customXml/", StringComparison.OrdinalIgnoreCase);

    /// <summary>The document's own XML parts, by name in ordinal order.</summary>
    static IEnumerable<(string Name, XDocument Doc)> Story(Dictionary<string, XDocument> xml) =>
        xml.Where(p => p.Key.StartsWith("word/", StringComparison.OrdinalIgnoreCase) && !Stripped(p.Key) && !p.Key.EndsWith(".rels", StringComparison.OrdinalIgnoreCase))
            .OrderBy(p => p.Key, StringComparer.Ordinal)
            .Select(p => (p.Key, p.Value));

    /// <summary>Removes personal parts, settings, revision ids and image metadata; returns what was removed.</summary>
    static List<TemplateIssue> Clean(Dictionary<string, byte[]> parts, Dictionary<string, XDocument> xml, ITempFileFactory temps, List<TemplateIssue> errors)
    {
        var removed = new List<TemplateIssue>();

        // ToList, because the loop removes from the dictionary it reads; ordinal order keeps the
        // report stable.
        foreach (var name in parts.Keys.Where(Stripped).OrderBy(p => p, StringComparer.Ordinal).ToList())
        {
            parts.Remove(name);
            // Removing the parsed copy as well keeps the part out of Story and out of the stored
            // package.
            xml.Remove(name);
            removed.Add(new TemplateIssue("removed", name, "part"));
        }

        foreach (var (owner, doc) in xml.Where(p => p.Key.EndsWith(".rels", StringComparison.OrdinalIgnoreCase)).ToList())
        {
            foreach (var relationship in doc.Root!.Elements(R + "Relationship").ToList())
            {
                // A relationship to a part removed above, or never present, is dropped. For
                // example, _rels/.rels pointing at docProps/core.xml. External targets stay.
                if ((string?)relationship.Attribute("TargetMode") != "External" && !parts.ContainsKey(Target(owner, (string?)relationship.Attribute("Target") ?? "")))
                {
                    relationship.Remove();
                }
            }
        }

        if (xml.GetValueOrDefault("[Content_Types].xml") is { } content)
        {
            // PartName is absolute ("/word/document.xml") while part keys are not. Default
            // entries, keyed by extension, stay.
            content.Root!.Elements(CT + "Override").Where(o => !parts.ContainsKey(((string?)o.Attribute("PartName") ?? "").TrimStart('/'))).Remove();
        }

        if (xml.GetValueOrDefault("word/settings.xml") is { } settings)
        {
            foreach (var name in new[] { "docVars", "rsids" })
            {
                if (settings.Root!.Element(W + name) is { } element)
                {
                    element.Remove();
                    removed.Add(new TemplateIssue("removed", "word/settings.xml", name));
                }
            }
        }

        foreach (var (_, doc) in Story(xml))
        {
            // Removes every revision-id attribute (rsidR, rsidRPr, rsidP and the rest) from all
            // story parts, styles.xml included.
            doc.Descendants().Attributes().Where(a => a.Name.Namespace == W && a.Name.LocalName.StartsWith("rsid", StringComparison.Ordinal)).Remove();
        }

        foreach (var name in MediaParts(parts, xml).Where(p => MediaKind(p) is not null))
        {
            byte[] cleared;
            List<string> kept;
            try
            {
                // Only JPEG and PNG parts reach here, so anything not JPEG is handled as PNG.
                if (MediaKind(name) != "jpeg")
                {
                    cleared = PngChunks.Strip(parts[name]);
                    kept = [];
                }
                else
                {
                    (cleared, kept) = ImageMetadata.ClearJpeg(parts[name], temps);
                }
            }
            catch (InvalidDataException e)
            {
                // An image that cannot be parsed is an error, and its part is left untouched.
                errors.Add(new TemplateIssue("imageMetadata", name, e.Message));
                continue;
            }

            // A JPEG reported as still carrying metadata is an error, and its part stays as it
            // was.
            if (kept.Count > 0)
            {
                errors.Add(new TemplateIssue("imageMetadata", name, "kept " + string.Join(", ", kept)));
            }
            else if (!cleared.AsSpan().SequenceEqual(parts[name]))
            {
                parts[name] = cleared;
                removed.Add(new TemplateIssue("removed", name, "image metadata"));
            }
        }

        return removed;
    }

    /// <summary>The media parts: by extension, or as the target of an image relationship.</summary>
    static List<string> MediaParts(Dictionary<string, byte[]> parts, Dictionary<string, XDocument> xml)
    {
        var targets = xml.Where(p => p.Key.EndsWith(".rels", StringComparison.OrdinalIgnoreCase) && !Stripped(p.Key))
            .SelectMany(p => p.Value.Root!.Elements(R + "Relationship")
                .Where(r => (string?)r.Attribute("TargetMode") != "External" && (((string?)r.Attribute("Type"))?.EndsWith("/image", StringComparison.Ordinal) ?? false))
                .Select(r => Target(p.Key, (string?)r.Attribute("Target") ?? "")))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // A part is media by its extension or by being an image target. So word/media/image1.bin
        // behind an image relationship is included and, having no known kind, reported as a wrong
        // format.
        return parts.Keys
            .Where(p => !Stripped(p) && !IsXml(p) && (ImageExtensions.Contains(Path.GetExtension(p).ToLowerInvariant()) || targets.Contains(p)))
            .OrderBy(p => p, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// The kind is read from the extension only; the bytes are not inspected.
    /// </summary>
    static string? MediaKind(string part) => Path.GetExtension(part).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "jpeg",
        ".png" => "png",
        _ => null,
    };

    /// <summary>A relationship's target, as a part name within the package.</summary>
    static string Target(string rels, string target)
    {
        if (target.StartsWith('/'))
        {
            return target.TrimStart('/');
        }

        // Worked example: word/_rels/document.xml.rels describes word/document.xml, so the base
        // folder is word. "media/image1.png" becomes word/media/image1.png, and
        // "../customXml/item1.xml" becomes customXml/item1.xml. The package's own _rels/.rels
        // gives an empty folder.
        var source = rels.Replace("_rels/", "", StringComparison.Ordinal);
        // GetDirectoryName may return backslashes; part names use slashes.
        var folder = Path.GetDirectoryName(source.Substring(0, source.Length - ".rels".Length))?.Replace('\\', '/') ?? "";
        var path = new List<string>(folder.Length == 0 ? [] : folder.Split('/'));

        foreach (var segment in target.Split('/'))
        {
            if (segment == "..")
            {
                // A ".." above the package root is dropped rather than failing.
                if (path.Count > 0)
                {
                    path.RemoveAt(path.Count - 1);
                }
            }
            else if (segment is not ("." or ""))
            {
                path.Add(segment);
            }
        }

        return string.Join('/', path);
    }

    static void Store(Dictionary<string, byte[]> parts, Dictionary<string, XDocument> xml, Stream stored) =>
        DocxPackage.Write(stored, parts.Select(p => KeyValuePair.Create(p.Key, xml.TryGetValue(p.Key, out var doc) ? Serialize(doc) : p.Value)), CompressionLevel.Optimal);

    static byte[] Serialize(XDocument doc)
    {
        using var stream = new MemoryStream();
        doc.Save(stream, SaveOptions.DisableFormatting);
        return stream.ToArray();
    }

    /// <summary>The Normal style's font and size, measured.</summary>
    static TemplateNormalFont? NormalFont(Dictionary<string, XDocument> xml)
    {
        // This takes the first theme part in the order the package listed its entries.
        var theme = xml.Where(p => p.Key.StartsWith("word/theme/", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value.Root).FirstOrDefault();
        string? family = null;
        double? size = null;

        foreach (var rPr in new Styles(xml.GetValueOrDefault("word/styles.xml")).NormalRunProperties())
        {
            // The first properties that name a font win: the Normal chain before the defaults.
            family ??= ThemedFont(rPr.Element(W + "rFonts"), theme);
            // w:sz is in half-points, so 22 gives 11 pt; zero or negative is ignored.
            if (size is null && int.TryParse((string?)rPr.Element(W + "sz")?.Attribute(W + "val"), out var halfPoints) && halfPoints > 0)
            {
                size = halfPoints / 2d;
            }
        }

        // With nothing named, Times New Roman at 10 pt is measured. The result is null when that
        // family is missing.
        return Measured(family ?? "Times New Roman", size ?? 10d);
    }

    /// <summary>A run's ASCII font, directly or through the theme's major or minor font.</summary>
    static string? ThemedFont(XElement? rFonts, XElement? theme)
    {
        if (rFonts is null)
        {
            return null;
        }
        if ((string?)rFonts.Attribute(W + "ascii") is { Length: > 0 } ascii)
        {
            return ascii;
        }
        if ((string?)rFonts.Attribute(W + "asciiTheme") is not { } slot)
        {
            return null;
        }

        // A slot starting with "major" uses the major font; every other slot uses the minor font.
        var font = theme?.Descendants(A + (slot.StartsWith("major", StringComparison.Ordinal) ? "majorFont" : "minorFont")).FirstOrDefault();
        return (string?)font?.Element(A + "latin")?.Attribute("typeface") is { Length: > 0 } typeface ? typeface : null;
    }

    /// <summary>A font's advance widths at 1000 units; null when this machine does not have the family.</summary>
    internal static TemplateNormalFont? Measured(string family, double sizePt)
    {
        using var typeface = SKTypeface.FromFamilyName(family);
        // FromFamilyName can return another family for a missing name. A name that differs is
        // treated as not installed.
        if (typeface is null || !typeface.FamilyName.Equals(family, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        using var font = new SKFont(typeface, 1000f, 1f, 0f);
        // At 1000 units each width is in thousandths of the em. Rounding to three places before
        // the ceiling keeps float noise from adding a unit: 556.0002 stays 556, while 556.4
        // becomes 557.
        return new TemplateNormalFont(family, sizePt, [.. MeasuredCodePoints.Select(cp => (int)Math.Ceiling(Math.Round((double)font.MeasureText(char.ConvertFromUtf32(cp)), 3)))]);
    }

    /// <summary>A styles part, resolved the way a reader resolves a run's hidden toggle and colour.</summary>
    sealed class Styles
    {
        readonly Dictionary<string, XElement> byId = new(StringComparer.Ordinal);
        readonly Dictionary<string, string> defaults = new(StringComparer.Ordinal);
        readonly XElement? docDefaults;

        public Styles(XDocument? styles)
        {
            var root = styles?.Root;
            foreach (var style in root?.Elements(W + "style") ?? [])
            {
                if ((string?)style.Attribute(W + "styleId") is not { } id)
                {
                    continue;
                }

                // For a repeated id the first style wins, and so does the first default per type.
                byId.TryAdd(id, style);
                if ((string?)style.Attribute(W + "default") is "1" or "true" && (string?)style.Attribute(W + "type") is { } type)
                {
                    defaults.TryAdd(type, id);
                }
            }

            docDefaults = root?.Element(W + "docDefaults")?.Element(W + "rPrDefault")?.Element(W + "rPr");
            // Names are display names from w:name, not ids; a style without one is left out.
            Names = [.. byId.Values.Select(s => (string?)s.Element(W + "name")?.Attribute(W + "val")).OfType<string>()];
        }

        public IReadOnlyList<string> Names { get; }

        public bool IsHidden(XElement run)
        {
            // A toggle set on the run itself, on or off, decides alone. w:vanish w:val="0" returns
            // false here, not null.
            if (HiddenToggle(run.Element(W + "rPr")) is { } direct)
            {
                return direct;
            }

            // Within a level the nearest style wins: a style's own setting comes before that of
            // the style it is based on.
            var levels = Levels(run).Select(level => level.Select(HiddenToggle).FirstOrDefault(v => v.HasValue)).OfType<bool>().ToList();
            // Hidden is a toggle. Each level that sets it flips the result, so a paragraph style
            // and a character style that both hide text leave the run visible (true ^ true =
            // false). The document defaults are read only when no level sets it.
            return levels.Count > 0 ? levels.Aggregate(false, (hidden, v) => hidden ^ v) : HiddenToggle(docDefaults) ?? false;
        }

        public string? Colour(XElement run) =>
            ColourOf(run.Element(W + "rPr"))
            ?? Levels(run).Reverse().SelectMany(level => level).Select(ColourOf).FirstOrDefault(c => c != null)
            ?? ColourOf(docDefaults);

        /// <summary>The Normal style's run properties, then the document defaults.</summary>
        public IEnumerable<XElement> NormalRunProperties() =>
            Chain(defaults.GetValueOrDefault("paragraph")).Where(rPr => rPr.Parent?.Name == W + "style").Append(docDefaults).OfType<XElement>();

        /// <summary>The style chains a run inherits from: its table's, its paragraph's, its own.</summary>
        IEnumerable<IEnumerable<XElement>> Levels(XElement run)
        {
            // A run passed here must sit in a paragraph, or First throws; both callers take their
            // runs from Runs.
            var paragraph = run.Ancestors(W + "p").First();
            var table = run.Ancestors(W + "tbl").FirstOrDefault();

            // Outside a table this level is empty. A table without its own style takes the default
            // table style.
            yield return table is not null
                ? Chain((string?)table.Element(W + "tblPr")?.Element(W + "tblStyle")?.Attribute(W + "val") ?? defaults.GetValueOrDefault("table"))
                : [];
            yield return Chain((string?)paragraph.Element(W + "pPr")?.Element(W + "pStyle")?.Attribute(W + "val") ?? defaults.GetValueOrDefault("paragraph"));
            yield return Chain((string?)run.Element(W + "rPr")?.Element(W + "rStyle")?.Attribute(W + "val") ?? defaults.GetValueOrDefault("character"));
        }

        /// <summary>A style's run properties, then those of the styles it is based on.</summary>
        IEnumerable<XElement> Chain(string? styleId)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            // The seen set stops a basedOn cycle; an unknown or missing id ends the chain.
            while (styleId is not null && seen.Add(styleId) && byId.TryGetValue(styleId, out var style))
            {
                // Conditional table formatting is taken whatever its condition, so a toggle or
                // colour set for one kind of row or cell counts for every cell.
                foreach (var rPr in style.Elements(W + "rPr").Concat(style.Elements(W + "tblStylePr").Elements(W + "rPr")))
                {
                    yield return rPr;
                }

                styleId = (string?)style.Element(W + "basedOn")?.Attribute(W + "val");
            }
        }

        /// <summary>Whether run properties hide text; null when they say nothing.</summary>
        public static bool? HiddenToggle(XElement? rPr)
        {
            var toggles = rPr?.Elements().Where(e => e.Name.Namespace == W && Hidden.Contains(e.Name.LocalName)).ToList();
            // Any hiding toggle that is not switched off hides the text. Only when every toggle
            // present is "0", "false" or "off" is the result false. With no toggle at all the
            // result is null, so callers fall through to the styles.
            return toggles is null || toggles.Count == 0
                ? null
                : toggles.Any(e => (string?)e.Attribute(W + "val") is not ("0" or "false" or "off"));
        }

        internal static string? ColourOf(XElement? rPr) => (string?)rPr?.Element(W + "color")?.Attribute(W + "val");
    }
}
