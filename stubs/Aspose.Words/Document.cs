// Stand-in for Aspose.Words (package not served): Document reads and writes .docx/.docm with the
// DocumentFormat.OpenXml SDK and hands every other format to LibreOffice headless (see LibreOffice.cs).
using Aspose.Words.Layout;
using Aspose.Words.Loading;
using Aspose.Words.Notes;
using Aspose.Words.Saving;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public abstract class DocumentBase : CompositeNode
    {
        internal DocumentBase() : base(null, null)
        {
        }
    }

    public partial class Document : DocumentBase
    {
        private readonly MemoryStream stream;

        internal WordprocessingDocument Package;

        internal PageLayout? Layout;

        /// <summary>A blank document: one section holding one empty paragraph (Letter, 1" margins).</summary>
        public Document()
        {
            this.Document = this;
            this.stream = new MemoryStream();
            using (var blank = WordprocessingDocument.Create(this.stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = blank.AddMainDocumentPart();
                main.Document = new W.Document(new W.Body(
                    new W.Paragraph(),
                    new W.SectionProperties(
                        new W.PageSize { Width = 12240U, Height = 15840U },
                        new W.PageMargin { Top = 1440, Right = 1440U, Bottom = 1440, Left = 1440U, Header = 720U, Footer = 720U, Gutter = 0U })));
                main.Document.Save();
            }

            this.Package = WordprocessingDocument.Open(this.stream, true);
            this.ReadTree();
        }

        public Document(string fileName) : this(fileName, null)
        {
        }

        public Document(string fileName, LoadOptions? loadOptions)
            : this(File.ReadAllBytes(fileName), Path.GetExtension(fileName), loadOptions, Path.GetDirectoryName(Path.GetFullPath(fileName)))
        {
        }

        public Document(Stream stream) : this(stream, null)
        {
        }

        public Document(Stream stream, LoadOptions? loadOptions) : this(ReadAll(stream), null, loadOptions)
        {
        }

        /// <summary>folder: where relative links are grounded (the input file's folder; null for streams).</summary>
        private Document(byte[] content, string? extension, LoadOptions? loadOptions, string? folder = null)
        {
            this.Document = this;
            // Loading progress is reported only at 0 and 100. Aspose.Words also reports estimated
            // progress in between.
            loadOptions?.ProgressCallback?.Notify(new DocumentLoadingArgs(0));
            byte[] docx = ToDocx(content, extension, loadOptions, folder);
            this.stream = new MemoryStream();
            this.stream.Write(docx, 0, docx.Length);
            this.stream.Position = 0;
            try
            {
                this.Package = WordprocessingDocument.Open(this.stream, true);
            }
            catch (Exception e) when (e is OpenXmlPackageException or InvalidDataException or IOException)
            {
                throw new FileCorruptedException("The document appears to be corrupted and cannot be loaded.", e);
            }

            ExternalResources.Package(this.Package, folder, loadOptions?.ResourceLoadingCallback);
            this.ReadTree();
            loadOptions?.ProgressCallback?.Notify(new DocumentLoadingArgs(100));
        }

        public override NodeType NodeType => NodeType.Document;

        public SectionCollection Sections => new(this);

        public Section? FirstSection => this.Sections.FirstOrDefault();

        public Section? LastSection => this.Sections.LastOrDefault();

        public LayoutOptions LayoutOptions { get; } = new();

        public EndnoteOptions EndnoteOptions => new(this);

        public StyleCollection Styles => new(this);

        public RevisionCollection Revisions => new(this);

        public int PageCount => (this.Layout ??= PageLayout.Build(this)).PageCount;

        private static byte[] ReadAll(Stream stream)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        private static bool StartsWith(byte[] content, params byte[] prefix) =>
            content.Length >= prefix.Length && content.AsSpan(0, prefix.Length).SequenceEqual(prefix);

        /// <summary>OOXML is read as it is; any other format is first converted to .docx by LibreOffice.</summary>
        private static byte[] ToDocx(byte[] content, string? extension, LoadOptions? options, string? folder)
        {
            var format = options?.LoadFormat ?? LoadFormat.Auto;
            string ext = (extension ?? string.Empty).ToLowerInvariant();
            bool ooxmlName = ext is ".docx" or ".docm" or ".dotx" or ".dotm";

            if (StartsWith(content, 0xD0, 0xCF, 0x11, 0xE0) && (ooxmlName || format is LoadFormat.Docx or LoadFormat.Docm))
            {
                // An OOXML name on a compound file: an encrypted (password-protected) package.
                if (string.IsNullOrEmpty(options?.Password))
                    throw new IncorrectPasswordException("The document password is incorrect.");
                // A correct password ends here too, because the stub never decrypts. Aspose.Words
                // opens the package once the password matches.
                throw new NotSupportedException("The Aspose.Words stand-in cannot decrypt password-protected OOXML documents.");
            }

            if (StartsWith(content, 0x50, 0x4B) && format is LoadFormat.Auto or LoadFormat.Docx or LoadFormat.Docm)
            {
                System.IO.Compression.ZipArchive zip;
                try
                {
                    zip = new System.IO.Compression.ZipArchive(new MemoryStream(content), System.IO.Compression.ZipArchiveMode.Read);
                }
                catch (InvalidDataException e)
                {
                    throw new FileCorruptedException("The document appears to be corrupted and cannot be loaded.", e);
                }

                using var _ = zip;
                if (zip.GetEntry("[Content_Types].xml") != null) return content;
                return LibreOffice.Convert(content, ".odt", "docx:MS Word 2007 XML");
            }

            string inExt = format switch
            {
                LoadFormat.Doc => ".doc",
                LoadFormat.Rtf => ".rtf",
                LoadFormat.Html => ".html",
                LoadFormat.Odt => ".odt",
                LoadFormat.Pdf => ".pdf",
                LoadFormat.Text => ".txt",
                _ => StartsWith(content, 0xD0, 0xCF, 0x11, 0xE0) ? ".doc"
                    : StartsWith(content, (byte)'{', (byte)'\\', (byte)'r', (byte)'t', (byte)'f') ? ".rtf"
                    : StartsWith(content, (byte)'%', (byte)'P', (byte)'D', (byte)'F') ? ".pdf"
                    : ext.Length > 0 ? ext : ".html",
            };
            string? inFilter = inExt switch
            {
                ".pdf" => "writer_pdf_import",
                ".html" or ".htm" or ".xhtml" => "HTML (StarWriter)",
                _ => null,
            };
            if (inExt is ".html" or ".htm" or ".xhtml" or ".txt")
                content = Markup(content, inExt == ".txt", options, folder);
            return LibreOffice.Convert(content, inExt, "docx:MS Word 2007 XML", inFilter);
        }

        /// <summary>
        /// HTML and text read in the load options' encoding are handed on as UTF-8 with a byte-order mark;
        /// without one the bytes pass through unchanged (Latin-1 maps each byte to one char and back).
        /// HTML's external resources pass the gate in ExternalResources.cs.
        /// </summary>
        private static byte[] Markup(byte[] content, bool plainText, LoadOptions? options, string? folder)
        {
            var encoding = options?.Encoding;
            string text = encoding == null ? System.Text.Encoding.Latin1.GetString(content) : encoding.GetString(content).TrimStart('\uFEFF');
            if (!plainText) text = ExternalResources.Html(text, folder, options?.ResourceLoadingCallback);
            return encoding == null ? System.Text.Encoding.Latin1.GetBytes(text) : System.Text.Encoding.UTF8.GetPreamble().Concat(System.Text.Encoding.UTF8.GetBytes(text)).ToArray();
        }

        internal OpenXmlElement? FindNote(FootnoteType type, string id)
        {
            var main = this.Package.MainDocumentPart!;
            IEnumerable<OpenXmlElement>? notes = type == FootnoteType.Footnote
                ? main.FootnotesPart?.Footnotes?.Elements<W.Footnote>()
                : main.EndnotesPart?.Endnotes?.Elements<W.Endnote>();
            return notes?.FirstOrDefault(n => n.GetAttributes().Any(a => a.LocalName == "id" && a.Value == id));
        }

        private void ReadTree()
        {
            var main = this.Package.MainDocumentPart!;
            var body = main.Document.Body ?? new W.Body();
            var group = new W.Body();

            foreach (var element in body.ChildElements)
            {
                if (element is W.SectionProperties last)
                {
                    this.AddSection(group, (W.SectionProperties)last.CloneNode(true));
                    group = null;
                    break;
                }

                var copy = element.CloneNode(true);
                var sectPr = (copy as W.Paragraph)?.ParagraphProperties?.SectionProperties;
                sectPr?.Remove();
                group.AppendChild(copy);
                if (sectPr != null)
                {
                    this.AddSection(group, sectPr);
                    group = new W.Body();
                }
            }

            if (group != null && (group.HasChildren || !this.Children.Any()))
                this.AddSection(group, new W.SectionProperties());

            var names = this.GetChildNodes(NodeType.BookmarkStart, true).Cast<BookmarkStart>()
                .GroupBy(b => b.Id).ToDictionary(g => g.Key, g => g.First().Name);
            foreach (var end in this.GetChildNodes(NodeType.BookmarkEnd, true).Cast<BookmarkEnd>())
                end.KnownName = names.TryGetValue(((W.BookmarkEnd)end.Element).Id?.Value ?? string.Empty, out var n) ? n : null;
        }

        private void AddSection(W.Body content, W.SectionProperties sectPr)
        {
            var main = this.Package.MainDocumentPart!;
            var section = new Section(this, sectPr) { ParentNode = this };
            this.Children.Add(section);

            var sectionBody = new Body(this) { ParentNode = section };
            section.Children.Add(sectionBody);
            WordXml.ReadChildren(this, sectionBody, content, new List<OpenXmlElement>());

            foreach (var reference in sectPr.ChildElements.OfType<W.HeaderFooterReferenceType>().ToList())
            {
                reference.Remove();
                string? id = reference.Id?.Value;
                if (id == null || !main.TryGetPartById(id, out var part) || part.RootElement == null) continue;
                var kind = reference.Type?.Value;
                bool header = reference is W.HeaderReference;
                var type = kind == W.HeaderFooterValues.First ? (header ? HeaderFooterType.HeaderFirst : HeaderFooterType.FooterFirst)
                    : kind == W.HeaderFooterValues.Even ? (header ? HeaderFooterType.HeaderEven : HeaderFooterType.FooterEven)
                    : (header ? HeaderFooterType.HeaderPrimary : HeaderFooterType.FooterPrimary);
                var hf = new HeaderFooter(this, type, part.RootElement.CloneNode(false)) { RelationshipId = id, ParentNode = section };
                WordXml.ReadChildren(this, hf, part.RootElement, new List<OpenXmlElement>());
                section.Children.Add(hf);
            }
        }

        /// <summary>Footnotes are numbered 1, 2, 3 and endnotes i, ii, iii unless settings.xml names another format.</summary>
        public void UpdateActualReferenceMarks()
        {
            var settings = this.Package.MainDocumentPart?.DocumentSettingsPart?.Settings;
            // Only the document-wide number format is read from settings. Start numbers and
            // per-section restarts are not applied, so numbering always begins at 1 and runs
            // through the whole document. Aspose.Words honours those settings.
            var footFormat = settings?.GetFirstChild<W.FootnoteDocumentWideProperties>()?.GetFirstChild<W.NumberingFormat>()?.Val?.Value;
            var endFormat = settings?.GetFirstChild<W.EndnoteDocumentWideProperties>()?.GetFirstChild<W.NumberingFormat>()?.Val?.Value;
            int footnotes = 0, endnotes = 0;
            foreach (var note in this.GetChildNodes(NodeType.Footnote, true).Cast<Footnote>())
            {
                note.ActualReferenceMark = note.FootnoteType == FootnoteType.Footnote
                    ? Numbering.Format(++footnotes, footFormat ?? W.NumberFormatValues.Decimal)
                    : Numbering.Format(++endnotes, endFormat ?? W.NumberFormatValues.LowerRoman);
            }
        }

        /// <summary>Works out on which page each node lies (see PageLayout) and reports to LayoutOptions.Callback.</summary>
        public void UpdatePageLayout()
        {
            // All events are sent after PageLayout.Build has finished, in a fixed sequence: one
            // Progress per page, then one StartingPagination, then one PageLayoutDone per page.
            // Aspose.Words raises them while it is laying the pages out.
            this.Layout = PageLayout.Build(this);
            var callback = this.LayoutOptions.Callback;
            if (callback == null) return;
            for (int page = 0; page < this.Layout.PageCount; page++) callback.Notify(new PageLayoutCallbackArgs(PageLayoutEvent.Progress, this, page));
            callback.Notify(new PageLayoutCallbackArgs(PageLayoutEvent.StartingPagination, this, 0));
            for (int page = 0; page < this.Layout.PageCount; page++) callback.Notify(new PageLayoutCallbackArgs(PageLayoutEvent.PageLayoutDone, this, page));
        }

        public void RemoveMacros()
        {
            var main = this.Package.MainDocumentPart!;
            if (main.VbaProjectPart != null) main.DeletePart(main.VbaProjectPart);
        }

        public void Save(string fileName) => this.Save(fileName, SaveOptions.FormatOf(fileName));

        public void Save(string fileName, SaveFormat saveFormat) => this.Save(fileName, SaveOptions.CreateSaveOptions(saveFormat));

        public void Save(string fileName, SaveOptions? saveOptions)
        {
            saveOptions ??= SaveOptions.CreateSaveOptions(SaveOptions.FormatOf(fileName));
            using var output = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
            this.Save(output, saveOptions);
        }

        public void Save(Stream stream, SaveFormat saveFormat) => this.Save(stream, SaveOptions.CreateSaveOptions(saveFormat));

        public void Save(Stream stream, SaveOptions saveOptions)
        {
            saveOptions.ProgressCallback?.Notify(new DocumentSavingArgs(0));
            byte[] docx = this.ToDocxBytes(saveOptions.SaveFormat == SaveFormat.Docm);
            byte[] result = saveOptions.SaveFormat is SaveFormat.Docx or SaveFormat.Docm
                ? docx
                : LibreOffice.Convert(
                    this.LayoutOptions.RevisionOptions.ShowRevisionMarks ? docx : TrackedChanges.AcceptAll(docx),
                    ".docx",
                    saveOptions.LibreOfficeTarget(this.LayoutOptions));
            stream.Write(result, 0, result.Length);
            saveOptions.ProgressCallback?.Notify(new DocumentSavingArgs(100));
        }

        private byte[] ToDocxBytes(bool macroEnabled)
        {
            this.WriteBack();
            this.Package.Save();
            var copy = new MemoryStream();
            copy.Write(this.stream.ToArray());
            copy.Position = 0;
            using (var doc = WordprocessingDocument.Open(copy, true))
            {
                var wanted = macroEnabled ? WordprocessingDocumentType.MacroEnabledDocument : WordprocessingDocumentType.Document;
                if (doc.DocumentType != wanted) doc.ChangeDocumentType(wanted);
            }

            return copy.ToArray();
        }

        /// <summary>Writes the node tree back into the package's parts.</summary>
        private void WriteBack()
        {
            var main = this.Package.MainDocumentPart!;

            // Notes are numbered in document order; reference runs and note bodies take the new ids.
            var notes = this.GetChildNodes(NodeType.Footnote, true).Cast<Footnote>().ToList();
            this.WriteNotes(main.FootnotesPart?.Footnotes, notes.Where(n => n.FootnoteType == FootnoteType.Footnote).ToList());
            this.WriteNotes(main.EndnotesPart?.Endnotes, notes.Where(n => n.FootnoteType == FootnoteType.Endnote).ToList());

            var body = new W.Body();
            var sections = this.Sections.ToList();
            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                var sectPr = (W.SectionProperties)section.SectPr.CloneNode(true);
                foreach (var hf in section.HeadersFooters.Reverse())
                {
                    if (hf.RelationshipId == null || !main.TryGetPartById(hf.RelationshipId, out var part)) continue;
                    var root = part.RootElement!;
                    root.RemoveAllChildren();
                    WordXml.AppendGrouped(root, hf.Children, 0);
                    ((OpenXmlPartRootElement)root).Save();
                    var type = hf.HeaderFooterType switch
                    {
                        HeaderFooterType.HeaderFirst or HeaderFooterType.FooterFirst => W.HeaderFooterValues.First,
                        HeaderFooterType.HeaderEven or HeaderFooterType.FooterEven => W.HeaderFooterValues.Even,
                        _ => W.HeaderFooterValues.Default,
                    };
                    sectPr.PrependChild<OpenXmlElement>(hf.IsHeader
                        ? new W.HeaderReference { Id = hf.RelationshipId, Type = type }
                        : new W.FooterReference { Id = hf.RelationshipId, Type = type });
                }

                var blocks = new W.Body();
                WordXml.AppendGrouped(blocks, section.Body.Children, 0);
                if (i == sections.Count - 1)
                {
                    foreach (var block in blocks.ChildElements.ToList())
                    {
                        block.Remove();
                        body.AppendChild(block);
                    }

                    body.AppendChild(sectPr);
                }
                else
                {
                    if (blocks.LastChild is not W.Paragraph) blocks.AppendChild(new W.Paragraph());
                    var last = (W.Paragraph)blocks.LastChild!;
                    (last.ParagraphProperties ??= new W.ParagraphProperties()).SectionProperties = sectPr;
                    foreach (var block in blocks.ChildElements.ToList())
                    {
                        block.Remove();
                        body.AppendChild(block);
                    }
                }
            }

            main.Document.Body = body;
            main.Document.Save();
            main.StyleDefinitionsPart?.Styles?.Save();
        }

        private void WriteNotes(OpenXmlPartRootElement? root, List<Footnote> notes)
        {
            if (root == null)
            {
                if (notes.Count > 0) throw new NotSupportedException("The Aspose.Words stand-in cannot add a notes part to a document without one.");
                return;
            }

            // Separator notes (w:type set) stay; every other note is rewritten from the tree.
            int next = 1;
            foreach (var note in root.ChildElements.ToList())
            {
                bool separator = note.GetAttributes().Any(a => a.LocalName == "type");
                if (separator)
                {
                    string? id = note.GetAttributes().FirstOrDefault(a => a.LocalName == "id").Value;
                    if (int.TryParse(id, out int value)) next = Math.Max(next, value + 1);
                }
                else
                {
                    note.Remove();
                }
            }

            foreach (var note in notes) note.NewId = next++;
            foreach (var note in notes) root.AppendChild(note.NoteXml(note.NewId));
            root.Save();
        }
    }

    internal static class Numbering
    {
        internal static string Format(int value, W.NumberFormatValues format)
        {
            if (format == W.NumberFormatValues.LowerRoman) return Roman(value).ToLowerInvariant();
            if (format == W.NumberFormatValues.UpperRoman) return Roman(value);
            if (format == W.NumberFormatValues.LowerLetter) return Letter(value);
            if (format == W.NumberFormatValues.UpperLetter) return Letter(value).ToUpperInvariant();
            // Any other format, such as chicago symbols, falls back to decimal digits here,
            // whereas Aspose.Words renders those formats.
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Roman(int value)
        {
            var numerals = new (int, string)[] { (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"), (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I") };
            var text = new System.Text.StringBuilder();
            foreach (var (n, s) in numerals)
            {
                while (value >= n)
                {
                    text.Append(s);
                    value -= n;
                }
            }

            return text.ToString();
        }

        /// <summary>Word's letter numbering: a..z, then aa..zz, and so on.</summary>
        private static string Letter(int value) => new((char)('a' + (value - 1) % 26), (value - 1) / 26 + 1);
    }
}
