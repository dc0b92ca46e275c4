/*
 * Scans and cleans PDF files in two passes over a document loaded through QPdf. The first pass
 * runs the fixed list of QPdf-based steps, and the second saves a decrypted copy into memory and
 * lets PdfPig walk the raw content streams. Cleaning runs the raw-stream pass first, before any
 * step changes the document. A signed document is only scanned, and its original bytes are
 * returned, with every finding marked as preserved. If the password is wrong or absent, a password
 * issue is recorded instead of a result.
 */
using Lornetec.PDF.Common;
using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Cleaners.Pdf;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;

using log4net;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal class PdfCleaner : ICleaner
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PdfCleaner));

    /// <summary>
    /// Steps run in list order, and the same order is used for scanning, cleaning and the
    /// signed-document scan.
    /// </summary>
    private readonly IReadOnlyList<IStep> _steps;

    /// <summary>
    /// Raw-stream scan steps that walk decrypted content streams via PdfPig.
    /// </summary>
    private readonly IReadOnlyList<IPdfPigScanStep> _scanSteps = new IPdfPigScanStep[]
    {
        new ImproperRedactions(),
    };

    private readonly IDispatchingCleaner _cleaner;

    /// <summary>
    /// The dispatching cleaner is handed to each QPdf step, so a step can pass nested content back
    /// to it.
    /// </summary>
    public PdfCleaner(IDispatchingCleaner cleaner)
    {
        _cleaner = cleaner;

        _steps = new IStep[]
        {
            new Pdf.Info(),
            new XmpMetadata(),
            new JavaScriptActions(),
            new Pdf.Bookmarks(),
            new Pdf.AcroForms.AcroFormFieldFlattening(),
            new Annotations(),
            new EmbeddedFiles(),
            new EmbeddedImages(),
            new DigitalSignatures(),
        };
    }

    public IEnumerable<IssueItem> CheckAccess(
        IPasswordResolver resolver,
        ResourceNode path,
        Stream source)
    {
        // Returns no issues; password problems are reported from Scan and Clean when loading
        // fails.
        return [];
    }

    public void Scan(
        Config config,
        ScanReportBuilder report,
        ResourceNode path,
        Stream stream)
    {
        try
        {
            ScanInternal(config, report, path, stream);
        }
        catch (QPdfPasswordException)
        {
            // Only a password failure is caught here; any other exception from loading or the
            // steps reaches the caller.
            report.Add(path, Issue(config.PasswordResolver, path));
        }
    }

    private void ScanInternal(
        Config config,
        ScanReportBuilder report,
        ResourceNode path,
        Stream stream)
    {
        // The password may be null, and QPdfDoc.Load then throws QPdfPasswordException for an
        // encrypted file, which Scan turns into an issue.
        var password = config.PasswordResolver.GetPassword(path);
        var scanBuilder = report.WithPath(path);

        using var qpdf = QPdfDoc.Load(stream, password, path.ToPrettyString());

        foreach (var step in _steps)
        {
            step.Scan(_cleaner, config, qpdf, scanBuilder);
        }

        // Raw-stream pass: fully decrypt into an in-memory document and let PdfPig walk
        // content streams.
        ScanRawStreams(config, qpdf, scanBuilder, path);
    }

    /// <summary>
    /// Any failure in this pass is logged and turned into an incomplete-check issue for improper
    /// redactions, so the findings from the QPdf steps still stand.
    /// </summary>
    private void ScanRawStreams(Config config, QPdfDoc qpdf, FileScanBuilder scanBuilder, ResourceNode path)
    {
        try
        {
            using var decrypted = new MemoryStream();
            qpdf.Save(decrypted, encryption: new QpdfSaveEncryption.Decrypt());
            // Rewinds the stream after writing so PdfPig reads the saved copy from its first byte.
            decrypted.Position = 0;

            // Lenient parsing and skipped fonts let PdfPig open malformed or partly broken files
            // instead of throwing at once.
            var options = new UglyToad.PdfPig.ParsingOptions
            {
                UseLenientParsing = true,
                SkipMissingFonts = true,
            };
            using var pigDoc = UglyToad.PdfPig.PdfDocument.Open(decrypted, options);

            foreach (var step in _scanSteps)
            {
                step.Scan(config, pigDoc, scanBuilder);
            }
        }
        catch (Exception e)
        {
            // Streaming errors on malformed files shouldn't fail the overall scan.
            Log.Warn($"PdfPig scan failed for {path.ToPrettyString()}; skipping managed scan steps.", e);
            scanBuilder.Add(new Issue.IncompleteCheck([MetadataKind.ImproperRedaction]));
        }
    }

    private void CleanRawStreams(
        Config config,
        QPdfDoc qpdf,
        FileCleaningBuilder cleaningBuilder,
        ResourceNode path)
    {
        try
        {
            using var decrypted = new MemoryStream();
            qpdf.Save(decrypted, encryption: new QpdfSaveEncryption.Decrypt());
            decrypted.Position = 0;

            var options = new UglyToad.PdfPig.ParsingOptions
            {
                UseLenientParsing = true,
                SkipMissingFonts = true,
            };
            using var pigDoc = UglyToad.PdfPig.PdfDocument.Open(decrypted, options);

            // The scan steps write to a scan report, so a temporary one is built here and copied
            // into the cleaning report afterwards.
            var scanReportBuilder = new ScanReportBuilder();
            var scanBuilder = scanReportBuilder.WithPath(path);
            try
            {
                foreach (var step in _scanSteps)
                {
                    step.Scan(config, pigDoc, scanBuilder);
                }
            }
            finally
            {
                // Transfer whatever was found (or was incomplete) into the cleaning report.
                var scanReport = scanReportBuilder.BuildReport();
                foreach (var issueItem in scanReport.Issues)
                {
                    cleaningBuilder.Report.Add(issueItem.Resource, issueItem.Issue);
                }

                // Raw-stream findings are reported as preserved, since this pass reads the streams
                // without changing them.
                var preserve = new CleaningAction.Preserve();
                foreach (var scanItem in scanReport.Entries)
                {
                    cleaningBuilder.Report.Add(scanItem.Resource, scanItem.Entry, preserve);
                }
            }
        }
        catch (Exception e)
        {
            Log.Warn($"PdfPig scan failed during clean for {path.ToPrettyString()}; skipping managed scan steps.", e);
            cleaningBuilder.Add(new Issue.IncompleteCheck([MetadataKind.ImproperRedaction]));
        }
    }

    public Stream Clean(
        Config config,
        CleaningReportBuilder report,
        ResourceNode path,
        Stream source)
    {
        try
        {
            return CleanInternal(config, report, path, source);
        }
        catch (QPdfPasswordException)
        {
            report.Add(path, Issue(config.PasswordResolver, path));
            // On a password failure the input is returned as a memory stream, so the caller still
            // gets the file's content.
            return source.ToMemoryStream();
        }
    }

    private MemoryStream CleanInternal(
        Config config,
        CleaningReportBuilder report,
        ResourceNode path,
        Stream source)
    {
        var password = config.PasswordResolver.GetPassword(path);
        var cleaningBuilder = report.WithPath(path);

        using var qpdf = QPdfDoc.Load(source, password, path.ToPrettyString());

        // Raw-stream pass runs before the cleaning steps mutate the document.
        CleanRawStreams(config, qpdf, cleaningBuilder, path);

        var stream = new MemoryStream();

        // A signed document is scanned instead of cleaned, so its original bytes are returned
        // unchanged.
        if (DigitalSignatures.DocumentIsSigned(qpdf))
        {
            // Run a scan instead.
            ScanSignedDocument(config, report, path, qpdf);

            // QPdfDoc.Load has already read the source, so it is rewound before copying the
            // original bytes out.
            source.Position = 0;
            source.CopyTo(stream);
        }
        else
        {
            foreach (var step in _steps)
            {
                step.Clean(_cleaner, config, qpdf, cleaningBuilder);
            }

            // Runs after all steps, so the structure tree is tidied once the steps have finished
            // changing the document.
            CleanupRawStreamRebuilt(qpdf);

            // Passing null encryption saves the cleaned document with no encryption.
            qpdf.Save(stream, encryption: null);
        }

        // Both branches leave the write position at the end, so the stream is rewound for the
        // caller.
        stream.Position = 0;

        return stream;
    }

    /// <summary>
    /// Turns a scan of the signed document into cleaning-report entries: issues are copied as they
    /// are, and every entry is marked Preserve because nothing is changed.
    /// </summary>
    private void ScanSignedDocument(
        Config config,
        CleaningReportBuilder report,
        ResourceNode path,
        QPdfDoc pdf)
    {
        var scanReportBuilder = new ScanReportBuilder();
        var scanBuilder = scanReportBuilder.WithPath(path);

        foreach (var step in _steps)
        {
            step.Scan(_cleaner, config, pdf, scanBuilder);
        }

        var scanReport = scanReportBuilder.BuildReport();

        foreach (var issueItem in scanReport.Issues)
        {
            report.Add(issueItem.Resource, issueItem.Issue);
        }

        var preserve = new CleaningAction.Preserve();
        foreach (var scanItem in scanReport.Entries)
        {
            report.Add(scanItem.Resource, scanItem.Entry, preserve);
        }
    }

    /// <summary>
    /// Cleans up the structure tree, if the document has one.
    /// </summary>
    private static void CleanupRawStreamRebuilt(QPdfDoc doc)
    {
        if (doc.Root.TryGetValue("/StructTreeRoot", out QPdfDict? stRoot))
        {
            StructureTree.CleanupStructureTree(stRoot);
        }
    }

    /// <summary>
    /// A password that was supplied but failed gives PasswordInvalid; when the resolver has no
    /// password for the path, the result is PasswordRequired.
    /// </summary>
    private static Issue Issue(
        IPasswordResolver resolver,
        ResourcePath path)
    {
        if (resolver.GetPassword(path) != null) return new Issue.PasswordInvalid();
        return new Issue.PasswordRequired();
    }
}
