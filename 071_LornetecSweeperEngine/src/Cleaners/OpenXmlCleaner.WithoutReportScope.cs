using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using log4net;

namespace Lornetec.Sweeper.Engine.Cleaners;

/// <summary>
/// Base for the OOXML engines — presentations, workbooks, documents:
/// the same decrypt → clean → re-encrypt bracket around an OpenXmlPackage,
/// with only the document-specific steps differing.
/// </summary>
internal abstract class OpenXmlCleaner<TDocument> : ICleaner
    where TDocument : OpenXmlPackage
{
    protected readonly IDispatchingCleaner _cleaner;
    /// <summary>
    /// No fallback decryptor is passed here, so every non-password decrypt error is reported as a
    /// load failure.
    /// </summary>
    private readonly OoxmlEncryption _encryption = new();

    protected OpenXmlCleaner(IDispatchingCleaner cleaner)
    {
        _cleaner = cleaner;
    }

    protected abstract TDocument Open(Stream stream, bool isEditable);

    protected abstract void RunStepsScan(
        TDocument doc,
        IDateFormatter dateFormatter,
        Config config,
        FileScanBuilder context);

    protected abstract void RunStepsClean(
        TDocument doc,
        IDateFormatter dateFormatter,
        Config config,
        FileCleaningBuilder context);

    public IEnumerable<IssueItem> CheckAccess(
        IPasswordResolver resolver,
        ResourceNode path,
        Stream source)
    {
        var issues = new List<Issue>();
        // Only the issues matter here; the decrypted package itself is discarded.
        _encryption.TryDecrypt(resolver, path, source, issues, out _);

        return issues.Select(i => new IssueItem(path, i));
    }

    public void Scan(Config config, ScanReportBuilder report, ResourceNode path, Stream source)
    {
        // A non-seekable stream can't be restored, so its position is left wherever scanning ends.
        long position = source.CanSeek ? source.Position : 0;
        try
        {
            ScanInner(config, report, path, source);
        }
        finally
        {
            // Callers expect the stream back where they left it.
            if (source.CanSeek)
            {
                source.Position = position;
            }
        }
    }

    private void ScanInner(Config config, ScanReportBuilder report, ResourceNode path, Stream source)
    {
        var context = report.WithPath(path);

        var issues = new List<Issue>();
        // The resolver is dereferenced without a null check, so config must carry one before
        // scanning or cleaning.
        if (!_encryption.TryDecrypt(config.PasswordResolver!, path, source, issues, out var package))
        {
            issues.ForEach((i) => report.Add(path, i));
            return;
        }

        TDocument doc;
        try
        {
            // Opened read-only because scanning must not change the package.
            doc = Open(package.Stream, false);
        }
        catch (Exception ex)
        {
            report.Add(path, new Issue.LoadFailure(ex.Message));
            return;
        }

        try
        {
            using TDocument _ = doc;

            DateFormatter dateFormatter = new(config.Culture, config.TimeZone);
            // Step failures after a successful open are reported as engine failures, distinct from
            // the load failure above.
            RunStepsScan(doc, dateFormatter, config, context);
        }
        catch (Exception ex)
        {
            report.Add(path, new Issue.EngineFailure(ex.Message));
        }
    }

    public Stream Clean(Config config, CleaningReportBuilder report, ResourceNode path, Stream source)
    {
        // Cleaning writes the package in place and re-saves it, which needs a
        // MemoryStream to resize and rewind — copy here if the caller handed us
        // anything else.
        MemoryStream workStream = source.ToMemoryStream();

        var issues = new List<Issue>();
        if (!_encryption.TryDecrypt(config.PasswordResolver!, path, workStream, issues, out var package))
        {
            issues.ForEach((i) => report.Add(path, i));
            workStream.Position = 0;

            // On any failure the unchanged copy is returned rewound, so the caller keeps the
            // original bytes.
            return workStream;
        }

        // Plaintext packages come back as the same stream and are cleaned in a separate copy, so
        // workStream keeps the original bytes; decrypted ones are copied to a MemoryStream first.
        var cleaned = package.Stream == workStream
            ? workStream.ToMemoryStream()
            : package.Stream.ToMemoryStream();

        var context = report.WithPath(path);

        TDocument doc;
        try
        {
            doc = Open(cleaned, true);
        }
        catch (Exception ex)
        {
            report.Add(path, new Issue.LoadFailure(ex.Message));
            workStream.Position = 0;

            return workStream;
        }

        try
        {
            using TDocument _ = doc;

            DateFormatter dateFormatter = new(config.Culture, config.TimeZone);
            RunStepsClean(doc, dateFormatter, config, context);

            // Runs after the document-specific steps and before disposal, so their edits are also
            // covered.
            RelationshipTarget.ReplaceMalformedWithSentinel(doc);
        }
        catch (Exception ex)
        {
            report.Add(path, new Issue.EngineFailure(ex.Message));
            workStream.Position = 0;

            return workStream;
        }

        // Disposal at the end of the using block above saves the edits into the stream before it
        // is re-encrypted.
        return _encryption.Reencrypt(cleaned, package);
    }
}
