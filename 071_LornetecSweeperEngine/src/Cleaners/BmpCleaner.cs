/*
 * Handles BMP files by giving ordinary metadata work to the image cleaner and, when the BMP's
 * pixel data is an embedded JPEG or PNG, sending that inner image through the dispatcher as a
 * child resource. Scan and Clean both buffer the whole stream into a byte array first, so the same
 * bytes can be parsed and wrapped in fresh streams several times. Clean keeps the file
 * byte-for-byte when no entry needs action and splices in only a cleaned payload through
 * AssembleBmp. Otherwise it re-encodes the image, or the payload if there is one, as a plain BMP
 * without profiles and reports every entry as removed.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Bmp;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal sealed class BmpCleaner : ICleaner
{
    // Magic-byte prefixes: JPEG starts FF D8 FF; PNG is the fixed 8-byte
    // signature.
    private static readonly byte[] JpegSignature = { 0xFF, 0xD8, 0xFF };

    private static readonly byte[] PngSignature =
        { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

    private readonly ImageCleaner _imageCleaner;
    private readonly IDispatchingCleaner _dispatcher;

    public BmpCleaner(ImageCleaner imageCleaner, IDispatchingCleaner dispatcher)
    {
        _imageCleaner = imageCleaner;
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Access checks go entirely to the image cleaner; the embedded payload is not examined here.
    /// </summary>
    public IEnumerable<IssueItem> CheckAccess(
        IPasswordResolver passwords,
        ResourceNode path,
        Stream stream) =>
        _imageCleaner.CheckAccess(passwords, path, stream);

    public void Scan(
        Config config,
        ScanReportBuilder report,
        ResourceNode path,
        Stream stream)
    {
        // Rewinding lets ReadFully capture the whole file; a non-seekable stream is read from
        // wherever it currently stands.
        if (stream.CanSeek)
            stream.Position = 0;

        var data = stream.ReadFully();

        // Each consumer gets its own MemoryStream over the buffered bytes, so one reader's
        // position cannot affect the next.
        _imageCleaner.Scan(config, report, path, new MemoryStream(data));

        // The payload is scanned as a named child, so its findings are attributed to a nested
        // resource rather than to the BMP itself.
        if (TryExtractPayload(data, out var payload, out var payloadName))
            _dispatcher.ScanChild(config, report, path, payloadName, new MemoryStream(payload));
    }

    public Stream Clean(
        Config config,
        CleaningReportBuilder report,
        ResourceNode path,
        Stream source)
    {
        if (source.CanSeek)
            source.Position = 0;

        var data = source.ReadFully();

        var scanBuilder = new ScanReportBuilder();
        _imageCleaner.Scan(config, scanBuilder, path, new MemoryStream(data));
        var scanReport = scanBuilder.BuildReport();

        // Only entries whose policy action is not Preserve require rewriting; if every entry is
        // preserved, the bytes pass through unchanged.
        var hasEntries = scanReport.Entries.Any(e =>
            config.Policy.GetAction(path, e.Entry.Kind) is not CleaningAction.Preserve);

        var hasPayload = TryExtractPayload(data, out var payload, out var payloadName);

        if (!hasEntries)
        {
            report.AddPreserved(scanReport);

            if (!hasPayload)
                return new MemoryStream(data);

            // The dispatcher cleans the payload under its embedded.jpg or embedded.png name, and
            // the result is spliced back so the original BMP header survives.
            using var cleanedPayload = _dispatcher.CleanChild(
                config, report, path, payloadName, new MemoryStream(payload));

            return AssembleBmp(data, cleanedPayload.ReadFully());
        }

        foreach (var issue in scanReport.Issues)
            report.Add(issue.Resource, issue.Issue);

        // With a payload, the decoded JPEG or PNG becomes the pixel source, so the output is an
        // ordinary BMP with the embedding gone.
        var cleanInput = hasPayload ? new MemoryStream(payload) : new MemoryStream(data);

        var cleanImage = new MemoryStream();
        using (var image = Image.Load(cleanInput))
        {
            // ImageSharp 2.x encoders have no SkipMetadata switch: the profiles are dropped here.
            image.Metadata.ExifProfile = null;
            image.Metadata.IptcProfile = null;
            image.Metadata.XmpProfile = null;
            image.Metadata.IccProfile = null;
            image.SaveAsBmp(cleanImage, new BmpEncoder());
        }
        // Rewound so the caller reads the encoded BMP from its first byte.
        cleanImage.Position = 0;

        var preserved = new HashSet<MetadataKind>();
        var replaced = new HashSet<MetadataKind>();
        // Re-encoding drops all metadata, so each entry is reported as removed whatever the policy
        // asked; kinds that were meant to be preserved or string-replaced are gathered to report
        // that those actions could not be honored.
        foreach (var item in scanReport.Entries)
        {
            report.Add(path, item.Entry, new CleaningAction.Remove());

            switch (config.Policy.GetAction(path, item.Entry.Kind))
            {
                case CleaningAction.Preserve:
                    preserved.Add(item.Entry.Kind);
                    break;
                case CleaningAction.StringReplace:
                    replaced.Add(item.Entry.Kind);
                    break;
            }
        }

        if (preserved.Count > 0)
        {
            report.Add(
                path,
                new Issue.LimitedPolicySupport(CleaningActionKind.Preserve, preserved));
        }

        if (replaced.Count > 0)
        {
            report.Add(
                path,
                new Issue.LimitedPolicySupport(CleaningActionKind.StringReplace, replaced));
        }

        if (!hasPayload)
        {
            return cleanImage;
        }

        // The payload was decoded and re-encoded as well, so its metadata is also gone; a separate
        // scan records what was dropped and under which nested resources.
        var payloadScanBuilder = new ScanReportBuilder();
        _dispatcher.ScanChild(
            config, payloadScanBuilder, path, payloadName, new MemoryStream(payload));
        var payloadScan = payloadScanBuilder.BuildReport();

        foreach (var issue in payloadScan.Issues)
            report.Add(issue.Resource, issue.Issue);

        // Grouping by resource yields one LimitedPolicySupport issue per nested resource instead
        // of one per entry.
        var preservedByPayloadResource = new Dictionary<ResourcePath, HashSet<MetadataKind>>();
        var replacedByPayloadResource = new Dictionary<ResourcePath, HashSet<MetadataKind>>();
        foreach (var item in payloadScan.Entries)
        {
            report.Add(item.Resource, item.Entry, new CleaningAction.Remove());

            switch (config.Policy.GetAction(item.Resource, item.Entry.Kind))
            {
                case CleaningAction.Preserve:
                    if (!preservedByPayloadResource.TryGetValue(item.Resource, out var p))
                        preservedByPayloadResource[item.Resource] = p = [];
                    p.Add(item.Entry.Kind);
                    break;
                case CleaningAction.StringReplace:
                    if (!replacedByPayloadResource.TryGetValue(item.Resource, out var r))
                        replacedByPayloadResource[item.Resource] = r = [];
                    r.Add(item.Entry.Kind);
                    break;
            }
        }

        foreach (var (resource, kinds) in preservedByPayloadResource)
        {
            report.Add(
                resource,
                new Issue.LimitedPolicySupport(CleaningActionKind.Preserve, kinds));
        }

        foreach (var (resource, kinds) in replacedByPayloadResource)
        {
            report.Add(
                resource,
                new Issue.LimitedPolicySupport(CleaningActionKind.StringReplace, kinds));
        }

        return cleanImage;
    }

    // A BMP whose compression field says JPEG (4) or PNG (5) carries that
    // image as its pixel data. The data offset in the file header is honored
    // rather than assumed.
    private static bool TryExtractPayload(
        byte[] data,
        out byte[] payload,
        out FilePath payloadName)
    {
        // Defaults are set first so both out values are assigned on every early false return.
        payload = [];
        payloadName = (FilePath)"embedded.bin";

        const int minHeaderSize = 14 + 40; // BITMAPFILEHEADER + smallest header size

        // Requiring 54 bytes keeps the fixed reads at offsets 10, 14, 30 and 34 inside the array.
        if (data.Length < minHeaderSize || data[0] != 'B' || data[1] != 'M')
            return false;

        var dataOffset = BitConverter.ToInt32(data, 10);
        var headerSize = BitConverter.ToInt32(data, 14);

        // The 14L widening stops a huge header size from overflowing int and slipping past the
        // bounds check.
        if (headerSize < 40 || 14L + headerSize > data.Length)
            return false;

        // Offset 30 is the compression field, 16 bytes into the info header that starts at 14.
        var possibleSignature = BitConverter.ToInt32(data, 30);

        if (possibleSignature is not (4 or 5))
        {
            return false;
        }

        // Offset 34 is the image size field, which here gives the payload length; zero or negative
        // means no usable payload.
        if (BitConverter.ToInt32(data, 34) <= 0)
        {
            return false;
        }

        var payloadSize = BitConverter.ToInt32(data, 34);

        // The payload must start after both headers, which also rejects a negative data offset.
        if (dataOffset < 14 + headerSize)
            return false;

        // Long arithmetic keeps offset plus size from wrapping before it is compared with the file
        // length.
        if ((long)dataOffset + payloadSize > data.Length)
            return false;

        var signature = possibleSignature == 4 ? JpegSignature : PngSignature;

        if (payloadSize < signature.Length)
            return false;

        // The magic bytes must match, so a compression field that names JPEG or PNG over other
        // data is not treated as a payload.
        for (var i = 0; i < signature.Length; i++)
        {
            if (data[dataOffset + i] != signature[i])
                return false;
        }

        payload = new byte[payloadSize];
        Buffer.BlockCopy(data, dataOffset, payload, 0, payloadSize);

        // The extension in this name decides which cleaner the dispatcher picks for the child.
        payloadName = (FilePath)(possibleSignature == 4 ? "embedded.jpg" : "embedded.png");

        return true;
    }

    // Reassembles the BMP around the cleaned payload: file bytes before the
    // payload (the header) and after it (a valid BMP's trailing data is empty,
    // but be tolerant) are carried over, the file size and biSizeImage are
    // updated, and a V5 header's profile data offset is adjusted by the
    // payload growth when the profile lies after the payload.
    private static MemoryStream AssembleBmp(byte[] data, byte[] cleanedPayload)
    {
        var dataOffset = BitConverter.ToInt32(data, 10);
        var originalSize = BitConverter.ToInt32(data, 34);

        // Example: offset 54, original payload 1000, file 1054 bytes, cleaned payload 800 gives
        // suffix 0 and total 854.
        var payloadEnd = dataOffset + originalSize;
        var suffixLength = data.Length - payloadEnd;

        var totalLength = dataOffset + cleanedPayload.Length + suffixLength;

        var output = new byte[totalLength];
        Buffer.BlockCopy(data, 0, output, 0, dataOffset);
        Buffer.BlockCopy(cleanedPayload, 0, output, dataOffset, cleanedPayload.Length);

        if (suffixLength > 0)
        {
            Buffer.BlockCopy(data, payloadEnd, output, dataOffset + cleanedPayload.Length, suffixLength);
        }

        // Offset 2 is the file size field, and offset 34 receives the new payload length.
        BitConverter.GetBytes(totalLength).CopyTo(output, 2);
        BitConverter.GetBytes(cleanedPayload.Length).CopyTo(output, 34);

        // BITMAPV5HEADER: the profile data offset, relative to the header, is at 112.
        var headerSize = BitConverter.ToInt32(data, 14);

        if (headerSize >= 124)
        {
            const int offsetField = 14 + 112;

            var pixelAddress = BitConverter.ToInt32(data, offsetField);

            // The profile offset is relative to the info header at 14, so it moves only when the
            // profile starts at or after the old payload end; example: 1200 becomes 1000 when the
            // payload shrinks by 200.
            if (14 + pixelAddress >= payloadEnd)
            {
                BitConverter
                    .GetBytes(pixelAddress + (cleanedPayload.Length - originalSize))
                    .CopyTo(output, offsetField);
            }
        }

        return new MemoryStream(output);
    }
}
