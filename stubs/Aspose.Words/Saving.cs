// Stand-in for Aspose.Words (package not served): save options. DOCX/DOCM are written by the OpenXml
// SDK; the other formats are converted from DOCX by LibreOffice headless with the filter named here.
namespace Aspose.Words
{
    public enum SaveFormat
    {
        Unknown,
        Doc,
        Docx,
        Docm,
        Rtf,
        Odt,
        Html,
        Pdf,
        Text,
    }
}

namespace Aspose.Words.Saving
{
    public abstract class SaveOptions
    {
        public virtual SaveFormat SaveFormat { get; set; }

        public IDocumentSavingCallback? ProgressCallback { get; set; }

        public bool UpdateFields { get; set; } = true;

        /// <summary>
        /// Aspose's SaveFormat has many more values, such as Xps, Epub and Markdown, each with its
        /// own options class; this stub knows only the formats listed, and Unknown throws
        /// ArgumentOutOfRangeException here.
        /// </summary>
        public static SaveOptions CreateSaveOptions(SaveFormat saveFormat) => saveFormat switch
        {
            SaveFormat.Docx or SaveFormat.Docm => new OoxmlSaveOptions { SaveFormat = saveFormat },
            SaveFormat.Doc => new DocSaveOptions(),
            SaveFormat.Odt => new OdtSaveOptions(),
            SaveFormat.Rtf => new RtfSaveOptions(),
            SaveFormat.Html => new HtmlSaveOptions(),
            SaveFormat.Pdf => new PdfSaveOptions(),
            SaveFormat.Text => new TxtSaveOptions(),
            _ => throw new ArgumentOutOfRangeException(nameof(saveFormat)),
        };

        internal static SaveFormat FormatOf(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".docx" or ".dotx" => SaveFormat.Docx,
            ".docm" or ".dotm" => SaveFormat.Docm,
            ".doc" or ".dot" => SaveFormat.Doc,
            ".rtf" => SaveFormat.Rtf,
            ".odt" => SaveFormat.Odt,
            ".html" or ".htm" => SaveFormat.Html,
            ".pdf" => SaveFormat.Pdf,
            ".txt" => SaveFormat.Text,
            _ => throw new ArgumentException($"Cannot tell the save format from '{fileName}'.", nameof(fileName)),
        };

        /// <summary>The LibreOffice --convert-to target for this format.</summary>
        internal virtual string LibreOfficeTarget(Aspose.Words.Layout.LayoutOptions layout) => this.SaveFormat switch
        {
            SaveFormat.Doc => "doc:MS Word 97",
            SaveFormat.Rtf => "rtf:Rich Text Format",
            SaveFormat.Odt => "odt:writer8",
            SaveFormat.Html => "html:HTML (StarWriter)",
            SaveFormat.Pdf => "pdf:writer_pdf_Export",
            SaveFormat.Text => "txt:Text (encoded):UTF8",
            _ => throw new NotSupportedException($"The Aspose.Words stand-in cannot write {this.SaveFormat}."),
        };

        /// <summary>
        /// Aspose encrypts the saved file when a non-empty password is set; this stub throws
        /// instead, so any non-empty Password on the DOCX, DOC or ODT options fails at once, and
        /// only null or empty is stored.
        /// </summary>
        internal static void RejectPassword(string? password)
        {
            if (!string.IsNullOrEmpty(password))
                throw new NotSupportedException("The Aspose.Words stand-in cannot write password-protected documents.");
        }
    }

    public class OoxmlSaveOptions : SaveOptions
    {
        private string? password;

        public OoxmlSaveOptions()
        {
            this.SaveFormat = SaveFormat.Docx;
        }

        public string? Password
        {
            get => this.password;
            set
            {
                RejectPassword(value);
                this.password = value;
            }
        }
    }

    public class DocSaveOptions : SaveOptions
    {
        private string? password;

        public DocSaveOptions()
        {
            this.SaveFormat = SaveFormat.Doc;
        }

        public string? Password
        {
            get => this.password;
            set
            {
                RejectPassword(value);
                this.password = value;
            }
        }
    }

    public class OdtSaveOptions : SaveOptions
    {
        private string? password;

        public OdtSaveOptions()
        {
            this.SaveFormat = SaveFormat.Odt;
        }

        public string? Password
        {
            get => this.password;
            set
            {
                RejectPassword(value);
                this.password = value;
            }
        }
    }

    public class RtfSaveOptions : SaveOptions
    {
        public RtfSaveOptions()
        {
            this.SaveFormat = SaveFormat.Rtf;
        }
    }

    public class TxtSaveOptions : SaveOptions
    {
        public TxtSaveOptions()
        {
            this.SaveFormat = SaveFormat.Text;
        }
    }

    public enum ExportListLabels
    {
        Auto,
        AsInlineText,
        ByHtmlTags,
    }

    /// <summary>LibreOffice always writes list labels as text; PrettyFormat and ExportListLabels are kept but not passed on.</summary>
    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlSaveOptions()
        {
            this.SaveFormat = SaveFormat.Html;
        }

        public ExportListLabels ExportListLabels { get; set; }

        public bool PrettyFormat { get; set; }
    }

    public enum PdfPageMode
    {
        UseNone,
        UseOutlines,
        UseThumbs,
        FullScreen,
        UseOC,
        UseAttachments,
    }

    public enum HeaderFooterBookmarksExportMode
    {
        None,
        First,
        All,
    }

    public class PdfSaveOptions : SaveOptions
    {
        public PdfSaveOptions()
        {
            this.SaveFormat = SaveFormat.Pdf;
        }

        /// <summary>
        /// Aspose sets the PDF viewer's opening page mode from this; the stub only turns
        /// UseOutlines into ExportBookmarks and ignores every other mode.
        /// </summary>
        public PdfPageMode PageMode { get; set; }

        /// <summary>
        /// This is kept but never read when the LibreOffice filter options are built, so it does
        /// not control header and footer bookmarks as it does in Aspose.
        /// </summary>
        public HeaderFooterBookmarksExportMode HeaderFooterBookmarksExportMode { get; set; } = HeaderFooterBookmarksExportMode.All;

        public PageSet PageSet { get; set; } = PageSet.All;

        /// <summary>
        /// The page set (zero-based) becomes LibreOffice's one-based PageRange; comments shown as
        /// annotations or balloons become ExportNotes / ExportNotesInMargin.
        /// </summary>
        internal override string LibreOfficeTarget(Aspose.Words.Layout.LayoutOptions layout)
        {
            var options = new List<string>
            {
                "\"ExportNotes\":{\"type\":\"boolean\",\"value\":\"" + (layout.CommentDisplayMode == Aspose.Words.Layout.CommentDisplayMode.ShowInAnnotations ? "true" : "false") + "\"}",
                "\"ExportNotesInMargin\":{\"type\":\"boolean\",\"value\":\"" + (layout.CommentDisplayMode == Aspose.Words.Layout.CommentDisplayMode.ShowInBalloons ? "true" : "false") + "\"}",
                "\"ExportBookmarks\":{\"type\":\"boolean\",\"value\":\"" + (this.PageMode == PdfPageMode.UseOutlines ? "true" : "false") + "\"}",
            };
            if (this.PageSet.Ranges.Count > 0)
            {
                string range = string.Join(",", this.PageSet.Ranges.Select(r => $"{r.From + 1}-{r.To + 1}"));
                options.Add("\"PageRange\":{\"type\":\"string\",\"value\":\"" + range + "\"}");
            }

            return "pdf:writer_pdf_Export:{" + string.Join(",", options) + "}";
        }
    }

    public class PageRange
    {
        public PageRange(int from, int to)
        {
            this.From = from;
            this.To = to;
        }

        public int From { get; }

        public int To { get; }
    }

    public class PageSet
    {
        internal readonly IReadOnlyList<PageRange> Ranges;

        public PageSet(params PageRange[] ranges)
        {
            this.Ranges = ranges;
        }

        /// <summary>Every page.</summary>
        public static PageSet All => new();
    }

    public interface IDocumentSavingCallback
    {
        void Notify(DocumentSavingArgs args);
    }

    public class DocumentSavingArgs
    {
        internal DocumentSavingArgs(double estimatedProgress)
        {
            this.EstimatedProgress = estimatedProgress;
        }

        /// <summary>Percent: 0 when saving starts, 100 when it ends.</summary>
        public double EstimatedProgress { get; }
    }
}
