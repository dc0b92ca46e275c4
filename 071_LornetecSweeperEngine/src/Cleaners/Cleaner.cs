/*
 * Routes each file to a format-specific cleaner chosen by its extension, and hands itself as the
 * dispatcher to the PDF, Office, ZIP and BMP cleaners. A single image cleaner instance serves
 * every plain image extension and also backs the BMP cleaner. Unsupported extensions get an
 * UnsupportedFile issue unless the path is allowlisted. Any exception other than
 * OutOfMemoryException thrown by a format cleaner is logged and becomes an EngineFailure issue
 * instead of propagating.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using static Lornetec.Sweeper.Engine.Reports.Issue;
using log4net;

using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal sealed class Cleaner : IDispatchingCleaner
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(Cleaner));

    /// <summary>
    /// Template extensions map to the same instance as their document counterparts.
    /// </summary>
    private readonly Dictionary<FileExtension, ICleaner> _cleanersByExtension;

    public Cleaner(
        ImageCleaner imageCleaner,
        IOoxmlDecryptFallback? docxDecryptFallback = null)
    {
        var pdfCleaner = new PdfCleaner(this);
        var docxCleaner = new DocxCleaner(this, docxDecryptFallback);
        var xlsxCleaner = new XlsxCleaner(this);
        var pptxCleaner = new PptxCleaner(this);
        var zipCleaner = new ZipCleaner(this);
        var bmpCleaner = new BmpCleaner(imageCleaner, this);

        _cleanersByExtension = new Dictionary<FileExtension, ICleaner>
        {
            { FileExtension.Pdf, pdfCleaner },
            { FileExtension.Docx, docxCleaner },
            { FileExtension.Dotx, docxCleaner },
            { FileExtension.Xlsx, xlsxCleaner },
            { FileExtension.Xltx, xlsxCleaner },
            { FileExtension.Pptx, pptxCleaner },
            { FileExtension.Potx, pptxCleaner },
            { FileExtension.Zip, zipCleaner },
            { FileExtension.Jpeg, imageCleaner },
            { FileExtension.Jpg, imageCleaner },
            { FileExtension.Png, imageCleaner },
            { FileExtension.Webp, imageCleaner },
            { FileExtension.UdifJpeg, imageCleaner },
            { FileExtension.UdifJpg, imageCleaner },
            { FileExtension.Bmp, bmpCleaner }
        };
    }

    /// <summary>
    /// The set of keys in the map is exactly what this dispatcher supports.
    /// </summary>
    public IReadOnlyCollection<FileExtension> SupportedExtensions =>
        _cleanersByExtension.Keys;

    /// <summary>
    /// An unknown extension produces no access issues rather than an error.
    /// </summary>
    public IEnumerable<IssueItem> CheckAccess(
        IPasswordResolver resolver,
        ResourceNode path,
        Stream source,
        FileExtension extension) =>
        _cleanersByExtension.TryGetValue(extension, out var cleaner)
            ? cleaner.CheckAccess(resolver, path, source)
            : [];

    public void Scan(
        Config config,
        ScanReportBuilder report,
        ResourceNode path,
        Stream source,
        FileExtension extension)
    {
        if (!_cleanersByExtension.TryGetValue(extension, out var cleaner))
        {
            if (!NoMetadataAllowlist.IsAllowlisted(path))
                report.Add(path, new UnsupportedFile());
        }
        else
        {
            try
            {
                // An entry with no issue is added for the path before delegating.
                report.Add(path, null);
                cleaner.Scan(config, report, path, source);
            }
            catch (Exception e) when (e is not OutOfMemoryException)
            {
                _log.Error(e);
                report.Add(path, new EngineFailure(e.Message));
            }
        }
    }

    public Stream Clean(
        Config config,
        CleaningReportBuilder report,
        ResourceNode path,
        Stream source,
        FileExtension extension)
    {
        if (!_cleanersByExtension.TryGetValue(extension, out var cleaner))
        {
            // Unsupported input is still copied out, so the caller always receives a new stream.
            var copy = source.ToMemoryStream();

            if (!NoMetadataAllowlist.IsAllowlisted(path))
                report.Add(path, new UnsupportedFile());

            return copy;
        }

        // The cleaner writes into a scope, so its entries reach the report only through Commit.
        var scope = report.OpenScope();

        try
        {
            var result = cleaner.Clean(config, scope, path, source);

            scope.Commit();

            return result;
        }
        // Skipping the scope's Commit() discards every entry the failed
        // cleaner accumulated; the source is returned unchanged.
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            _log.Error(e);
            report.Add(path, new EngineFailure(e.Message));
            // Rewound before copying, because the failed cleaner may already have consumed part of
            // the source.
            source.Position = 0;

            return source.ToMemoryStream();
        }
    }
}
