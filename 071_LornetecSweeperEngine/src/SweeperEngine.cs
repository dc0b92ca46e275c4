using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lornetec.Sweeper.Engine.Cleaners;
using Lornetec.Sweeper.Engine.Media;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine;

/// <summary>
/// The <see cref="ISweeperEngine"/>: each file becomes a resource directly below the root, its type is
/// resolved from its first bytes (falling back to its name's extension), and the
/// <see cref="Cleaner"/> hands it to the cleaner for that type. Nested files (zip entries, embedded
/// documents and images) come back through the same dispatcher as children of the file.
/// </summary>
internal sealed class SweeperEngine : ISweeperEngine
{
    private static readonly byte[] PdfSignature = "%PDF"u8.ToArray();

    private readonly IDispatchingCleaner _cleaner;

    public SweeperEngine(Lazy<ExifToolWrapper> exifTool, IOoxmlDecryptFallback? docxDecryptFallback = null)
    {
        _cleaner = new Cleaner(new ImageCleaner(exifTool), docxDecryptFallback);
    }

    public IReadOnlyCollection<FileExtension> SupportedExtensions => _cleaner.SupportedExtensions;

    public IEnumerable<IssueItem> CheckAccess(FilePath path, PasswordResolver resolver)
    {
        return CheckAccess(path, (IPasswordResolver)resolver);
    }

    public IEnumerable<IssueItem> CheckAccess(FilePath path)
    {
        return CheckAccess(path, NullPasswordResolver.Instance);
    }

    public ScanReport Scan(FilePath path)
    {
        // Without a configuration every kind is taken as one to remove, in the current culture.
        return Scan(new Config(DefaultPolicy.Remove, NullPasswordResolver.Instance, CultureInfo.CurrentCulture, TimeZoneInfo.Local), path);
    }

    public ScanReport Scan(Config config, FilePath path)
    {
        using var stream = ReadFile(path);
        return Scan(config, path, stream);
    }

    public ScanReport Scan(Config config, FilePath path, Stream source)
    {
        var seekable = source.AsSeekable();
        var report = new ScanReportBuilder();
        _cleaner.Scan(config, report, ResourcePath.From(path), seekable, DetectExtension(path, seekable));
        return report.BuildReport();
    }

    public (Stream sanitized, CleaningReport report) Clean(Config config, FilePath path, Stream source)
    {
        var seekable = source.AsSeekable();
        var report = new CleaningReportBuilder();
        var sanitized = _cleaner.Clean(config, report, ResourcePath.From(path), seekable, DetectExtension(path, seekable));
        return (sanitized, report.BuildReport());
    }

    public (Stream sanitized, CleaningReport report) Clean(Config config, FilePath path)
    {
        using var stream = ReadFile(path);
        return Clean(config, path, stream);
    }

    private IEnumerable<IssueItem> CheckAccess(FilePath path, IPasswordResolver resolver)
    {
        using var stream = ReadFile(path);
        // Materialised while the file's bytes are still open.
        return _cleaner.CheckAccess(resolver, ResourcePath.From(path), stream, DetectExtension(path, stream)).ToList();
    }

    // The file is read whole into memory, so the cleaners can seek and the file is not held open.
    private static MemoryStream ReadFile(FilePath path)
    {
        using var file = File.OpenRead((string)path);
        return file.ToMemoryStream();
    }

    /// <summary>
    /// A PDF or image header names the type whatever the file is called (a PDF saved as .docx is
    /// cleaned as a PDF); anything else, zip-based Office files included, goes by its extension.
    /// </summary>
    private static FileExtension DetectExtension(FilePath path, Stream source)
    {
        var start = source.Position;
        var header = new byte[8];
        var read = source.Read(header, 0, header.Length);
        source.Position = start;

        var bytes = header.AsSpan(0, read);
        if (bytes.StartsWith(PdfSignature))
        {
            return FileExtension.Pdf;
        }

        var image = ImageFormatSniffer.Detect(bytes);
        if (image == FileExtension.Unknown || image == path.Extension || (image == FileExtension.Jpeg && path.Extension == FileExtension.Jpg))
        {
            return path.Extension;
        }

        return image;
    }
}
