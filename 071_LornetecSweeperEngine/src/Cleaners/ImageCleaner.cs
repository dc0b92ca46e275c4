/*
 * Finds and strips metadata from image files by copying the input to a temporary file and running
 * ExifTool against that copy. Scan and Clean both read the whole stream, name the working copy
 * after the format sniffed from its first bytes, and pass ExifTool's tag list through IsStructural
 * so that only non-structural tags are reported. ToMetadataEntry and ToGroupedEntry map each
 * reported tag to a metadata kind. Clean asks the configured policy for an action per tag, clears
 * tags in bulk and then one by one, strips PNG chunks, reapplies string replacements, and fetches
 * the tags again to report what actually happened, including policy actions the result did not
 * honour. The ExifTool wrapper is created lazily on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Sweeper.Engine.Media;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Cleaners;

/// <summary>
/// Cleans image metadata by round-tripping the image through ExifTool on a temporary copy.
/// </summary>
internal sealed class ImageCleaner : ICleaner
{
    // Group prefixes (joined as "Group1:Group2:Group3") that only describe the image structure.
    private static readonly HashSet<string> StructuralGroupPrefixes = new(StringComparer.OrdinalIgnoreCase)
    {
        "ExifTool", "File:", "GIF:Image", "PNG:Image", "RIFF", "PNG:PNG-pHYs", "JFIF", "EXIF:IFD0:Image",
        "Composite", "EXIF:IFD1", "EXIF:InteropIFD", "APP14", "MPEG",
    };

    // Tag keys that only describe the image structure and are never reported.
    private static readonly HashSet<string> StructuralKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "ImageSize", "Megapixels", "WhitePoint", "EmbeddedJPG", "EmbeddedPNG", "ImageWidth", "ImageHeight",
        "BitDepth", "BitsPerSample", "SamplesPerPixel", "SampleFormat", "ColorComponents", "ColorType",
        "PhotometricInterpretation", "PlanarConfiguration", "Compression", "EncodingProcess", "Filter",
        "Interlace", "FillOrder", "Orientation", "RowsPerStrip", "StripOffsets", "StripByteCounts",
        "SubfileType", "ExtraSamples", "PageNumber", "XResolution", "YResolution", "ResolutionUnit",
        "PixelsPerUnitX", "PixelsPerUnitY", "PixelUnits", "JFIFVersion", "ColorSpace", "WhitePointX",
        "WhitePointY", "RedX", "RedY", "GreenX", "GreenY", "BlueX", "BlueY", "Gamma", "PrimaryChromaticities",
        "SignificantBits", "Palette", "Transparency", "BackgroundColor", "YCbCrPositioning", "YCbCrSubSampling",
        "YCbCrCoefficients", "SRGBRendering", "ProfileName", "AppleDataOffsets", "ExifByteOrder",
        "MakerNoteByteOrder", "ExifVersion", "ComponentsConfiguration", "ExifImageWidth", "ExifImageHeight",
        "ThumbnailOffset", "ThumbnailLength", "CurrentIPTCDigest", "IPTCDigest", "ProfileFileSignature",
        "ColorPrimaries", "TransferCharacteristics", "MatrixCoefficients", "VideoFullRangeFlag",
        "ApplicationRecordVersion", "EnvelopeRecordVersion", "CodedCharacterSet", "XMPToolkit", "LayerCount",
        "LayerRectangles", "LayerBlendModes", "LayerOpacities", "LayerVisible", "LayerNames",
        "LayerUnicodeNames", "LayerColors", "LayerModifyDates", "SlicesGroupName", "NumSlices",
        "PhotoshopThumbnail", "GlobalAngle", "GlobalAltitude", "URL_List", "PixelAspectRatio",
        "HasRealMergedData", "WriterName", "ReaderName", "AlphaChannelsNames", "DisplayedUnitsX",
        "DisplayedUnitsY", "PrintStyle", "PrintPosition", "PrintScale", "ChannelColorSpace",
        "ChannelColorData", "ChannelOpacity", "ChannelColorIndicates",
    };

    // Tag keys that are always reported, even when their group looks structural.
    private static readonly HashSet<string> AlwaysReportedKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "LinkedProfileName", "Comment", "Source", "Disclaimer", "Software", "ProcessingSoftware",
        "HostComputer", "LensMake", "LensModel", "Artist", "Copyright", "ImageDescription", "UserComment",
        "XPAuthor", "XPTitle", "XPSubject", "XPKeywords", "XPComment", "ImageUniqueID", "DateTimeOriginal",
        "ModifyDate", "CreateDate", "Make", "Model", "Title", "Description",
    };

    /// <summary>
    /// Resolved only when GetExifTool is first called, which in Scan and Clean happens after the
    /// working copy has been written.
    /// </summary>
    private readonly Lazy<ExifToolWrapper> _exifTool;
    /// <summary>
    /// Creates the temporary working copies; the constructor falls back to TempFileFactory.Default
    /// when none is given.
    /// </summary>
    private readonly ITempFileFactory _temps;

    public ImageCleaner(Lazy<ExifToolWrapper> exifTool, ITempFileFactory temps = null)
    {
        _exifTool = exifTool;
        _temps = temps ?? TempFileFactory.Default;
    }

    /// <summary>
    /// Written as an iterator that yields nothing, so image files never contribute access issues
    /// such as password prompts.
    /// </summary>
    public IEnumerable<IssueItem> CheckAccess(IPasswordResolver passwords, ResourceNode path, Stream stream)
    {
        yield break;
    }

    /// <summary>
    /// Reports every non-structural tag as a metadata entry without consulting the policy and never
    /// modifies the stream.
    /// </summary>
    public void Scan(Config config, ScanReportBuilder report, ResourceNode path, Stream stream)
    {
        // Any exception except OutOfMemoryException, including one from creating the temporary
        // file, is turned into a LoadFailure issue rather than propagated.
        try
        {
            byte[] bytes = stream.ReadFully();
            using DisposableTempFile working = _temps.FromBytes(WorkingFileName(path, bytes), bytes).AsDisposable();
            ExifToolWrapper exifTool = GetExifTool();

            List<MediaMetadataTag> tags;
            try
            {
                tags = exifTool.FetchMetadata(working.FilePath.ToString());
            }
            catch (ExifToolException ex) when (IsUnsupportedFormatMessage(ex.Message))
            {
                report.Add(path, new Issue.UnsupportedFile());
                return;
            }

            foreach (MediaMetadataTag tag in tags)
            {
                if (!IsStructural(tag))
                {
                    report.Add(path, ToMetadataEntry(tag));
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            report.Add(path, new Issue.LoadFailure(ex.Message));
        }
    }

    /// <summary>
    /// Unlike Scan, this method has no catch-all, so unexpected exceptions reach the caller; the
    /// known failure paths return the original stream rewound instead of cleaned bytes.
    /// </summary>
    public Stream Clean(Config config, CleaningReportBuilder report, ResourceNode path, Stream source)
    {
        byte[] bytes = source.ReadFully();
        using DisposableTempFile working = _temps.FromBytes(WorkingFileName(path, bytes), bytes).AsDisposable();
        ExifToolWrapper exifTool = GetExifTool();

        List<MediaMetadataTag> original;
        try
        {
            original = exifTool.FetchMetadata(working.FilePath.ToString());
        }
        catch (ExifToolException ex) when (IsUnsupportedFormatMessage(ex.Message))
        {
            report.Add(path, new Issue.UnsupportedFile());
            return Rewound(source);
        }

        // Reportable collects every non-structural tag; preserved keeps only tags whose action is
        // neither Remove nor StringReplace, so replaced tags are cleared first and rewritten later
        // by SetExifTags.
        var reportable = new List<MediaMetadataTag>();
        var preserved = new List<MediaMetadataTag>();
        var replacements = new List<(MediaMetadataTag, string)>();
        bool anyToClear = false;

        foreach (MediaMetadataTag tag in original)
        {
            if (IsStructural(tag))
            {
                continue;
            }

            reportable.Add(tag);
            CleaningAction action = config.Policy.GetAction(path, ToMetadataEntry(tag).Kind);
            switch (action)
            {
                case CleaningAction.Remove:
                    anyToClear = true;
                    break;
                case CleaningAction.StringReplace replace:
                    anyToClear = true;
                    replacements.Add((tag, replace.Value));
                    break;
                // Any other action, including Preserve, keeps the tag in the preserved list passed
                // to the bulk clear.
                default:
                    preserved.Add(tag);
                    break;
            }
        }

        // When every tag is preserved, no ExifTool write runs at all, though the PNG stripping and
        // the final re-check below still run.
        if (anyToClear)
        {
            ExifToolResponse cleared = exifTool.ClearExifAll(working.FilePath.ToString(), preserved, reportable);
            if (!cleared.IsSuccess)
            {
                // The warnings text of a failed clear is tested the same way as exception
                // messages, so an unsupported format is reported as such instead of as an engine
                // failure.
                if (IsUnsupportedFormatMessage(cleared.Warnings))
                {
                    report.Add(path, new Issue.UnsupportedFile());
                }
                else
                {
                    report.Add(path, new Issue.EngineFailure(cleared.Warnings));
                }

                return Rewound(source);
            }

            // Anything the bulk clear left behind is removed tag by tag.
            List<MediaMetadataTag> afterClear = exifTool.FetchMetadata(working.FilePath.ToString());
            // This set uses the tag type's own equality, while the later remaining lookup uses
            // TagIdentityComparer, which ignores values.
            var kept = new HashSet<MediaMetadataTag>(preserved);
            // A straggler is a non-structural tag that survived the bulk clear yet was not in the
            // preserved list.
            List<MediaMetadataTag> stragglers = afterClear.Where(t => !IsStructural(t) && !kept.Contains(t)).ToList();
            if (stragglers.Count > 0)
            {
                ExifToolResponse perTag = exifTool.ClearExifPerTag(working.FilePath.ToString(), stragglers);
                if (!perTag.IsSuccess)
                {
                    report.Add(path, new Issue.EngineFailure(perTag.Warnings));
                    return Rewound(source);
                }
            }
        }

        // The check uses the original resource's extension, not the sniffed working name, and an
        // empty stripped result leaves the working file untouched.
        if (path.FilePath.Extension.IsPng()
            && PngChunkStripper.TryStrip(File.ReadAllBytes((string)working.FilePath), out byte[] stripped)
            && stripped.Length != 0)
        {
            File.WriteAllBytes((string)working.FilePath, stripped);
        }

        // Replacements run after all clearing so the new values are not wiped; a failure is
        // reported but the partly cleaned file is still returned.
        if (replacements.Count > 0)
        {
            ExifToolResponse replaced = exifTool.SetExifTags(working.FilePath.ToString(), replacements);
            if (!replaced.IsSuccess)
            {
                report.Add(path, new Issue.EngineFailure(replaced.Warnings));
            }
        }

        List<MediaMetadataTag> remainingTags = exifTool.FetchMetadata(working.FilePath.ToString());
        // Keyed by group path and key only, so a tag whose value was rewritten still matches its
        // original; a later duplicate identity overwrites the earlier value.
        var remaining = new Dictionary<MediaMetadataTag, string>(TagIdentityComparer.Instance);
        foreach (MediaMetadataTag tag in remainingTags)
        {
            remaining[tag] = tag.Value;
        }

        var unhonouredPreserve = new HashSet<MetadataKind>();
        var unhonouredReplace = new HashSet<MetadataKind>();
        var unhonouredRemove = new HashSet<MetadataKind>();

        // The report is built from the original tags against what is actually left in the file,
        // not from what the policy asked for.
        foreach (MediaMetadataTag tag in original)
        {
            if (IsStructural(tag))
            {
                continue;
            }

            MetadataEntry entry = ToMetadataEntry(tag);
            CleaningAction action = config.Policy.GetAction(path, entry.Kind);

            // A tag that is gone is reported as removed whatever the policy said; if the policy
            // wanted it kept or replaced, its kind is recorded as unhonoured.
            if (!remaining.TryGetValue(tag, out _))
            {
                report.Add(path, entry, new CleaningAction.Remove());
                if (action is CleaningAction.Preserve)
                {
                    unhonouredPreserve.Add(entry.Kind);
                }
                else if (action is CleaningAction.StringReplace)
                {
                    unhonouredReplace.Add(entry.Kind);
                }
            }
            else if (action is CleaningAction.StringReplace replace)
            {
                report.Add(path, entry, replace);
            }
            else
            {
                // Any other surviving tag is reported as preserved, and if the policy asked for
                // removal its kind is marked unhonoured.
                report.Add(path, entry, new CleaningAction.Preserve());
                if (action is CleaningAction.Remove)
                {
                    unhonouredRemove.Add(entry.Kind);
                }
            }
        }

        // Each action kind yields at most one LimitedPolicySupport issue, listing every distinct
        // metadata kind for which it was not honoured.
        if (unhonouredPreserve.Count > 0)
        {
            report.Add(path, new Issue.LimitedPolicySupport(CleaningActionKind.Preserve, unhonouredPreserve));
        }

        if (unhonouredReplace.Count > 0)
        {
            report.Add(path, new Issue.LimitedPolicySupport(CleaningActionKind.StringReplace, unhonouredReplace));
        }

        if (unhonouredRemove.Count > 0)
        {
            report.Add(path, new Issue.LimitedPolicySupport(CleaningActionKind.Remove, unhonouredRemove));
        }

        // The cleaned bytes are copied into memory before the working file is disposed at the end
        // of the method, so the returned stream does not depend on that file.
        var output = new MemoryStream();
        using (FileStream cleaned = File.OpenRead((string)working.FilePath))
        {
            cleaned.CopyTo(output);
        }

        output.Position = 0L;
        return output;
    }

    /// <summary>
    /// Used on every early exit so the caller gets the unmodified input from its start after it has
    /// been read; this needs a seekable stream.
    /// </summary>
    private static Stream Rewound(Stream source)
    {
        source.Position = 0L;
        return source;
    }

    /// <summary>
    /// Always-reported keys are checked first, so a key such as Software under group
    /// EXIF:IFD0:Image is still reported even though that group is structural.
    /// </summary>
    private static bool IsStructural(MediaMetadataTag tag)
    {
        if (AlwaysReportedKeys.Contains(tag.Key))
        {
            return false;
        }

        // A structural key is hidden whatever its group, so ImageWidth is never reported.
        if (StructuralKeys.Contains(tag.Key))
        {
            return true;
        }

        // Null group levels are skipped before joining: groups File and System give File:System,
        // which matches the File: prefix, while a lone File group gives File and does not.
        string group = new[] { tag.GroupLevel1, tag.GroupLevel2, tag.GroupLevel3 }.WhereNotNull().StringJoin(":");
        return StructuralGroupPrefixes.Any(prefix => group.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An empty message counts as supported; the three phrases are matched case-insensitively
    /// anywhere in the text.
    /// </summary>
    private static bool IsUnsupportedFormatMessage(string message)
    {
        if (message.Length == 0)
        {
            return false;
        }

        return message.Contains("Not a valid", StringComparison.OrdinalIgnoreCase)
            || message.Contains("File format error", StringComparison.OrdinalIgnoreCase)
            || message.Contains("Unknown file type", StringComparison.OrdinalIgnoreCase);
    }

    // ExifTool dispatches on the file extension, so the working copy is named after the sniffed format.
    private static FileName WorkingFileName(ResourceNode resource, byte[] bytes)
    {
        // Only the first eight bytes, or fewer for a shorter file, are passed to the sniffer.
        FileName name = resource.FilePath.Name;
        FileExtension detected = ImageFormatSniffer.Detect(bytes.AsSpan(0, Math.Min(8, bytes.Length)));

        // An unrecognised format leaves the original name, so ExifTool still sees the original
        // extension.
        if (detected == FileExtension.Unknown)
        {
            return name;
        }

        if (detected == name.Extension)
        {
            return name;
        }

        // Jpeg and Jpg are treated as the same format, so photo.jpg holding JPEG bytes keeps its
        // name; a PNG named photo.jpg takes the detected extension instead.
        if (detected == FileExtension.Jpeg && name.Extension == FileExtension.Jpg)
        {
            return name;
        }

        return name.WithExtension(detected);
    }

    private ExifToolWrapper GetExifTool() => _exifTool.Value;

    /// <summary>
    /// The key switch is an exact, case-sensitive match, unlike the case-insensitive sets above,
    /// and unmatched keys fall back to classification by group.
    /// </summary>
    private static MetadataEntry ToMetadataEntry(MediaMetadataTag tag) => tag.Key switch
    {
        "DateTimeOriginal" or "CreateDate" or "GPSDateStamp" or "DateCreated" or "DigitalCreationDate"
            => new MetadataEntry.CreatedDate(tag.Value),
        "ModifyDate" or "MetadataDate"
            => new MetadataEntry.ModifiedDate(tag.Value),
        "Artist" or "XPAuthor" or "By-line" or "Creator" or "Author" or "Photographer" or "OwnerName"
            or "ArtworkCreator" or "ImageCreatorName"
            => new MetadataEntry.Author(tag.Value),
        "XPTitle" or "ObjectName" or "Title" or "Headline"
            => new MetadataEntry.Title(tag.Value),
        "ImageDescription" or "XPComment" or "UserComment" or "Caption-Abstract" or "Description"
            or "Comments" or "Comment" or "Disclaimer"
            => new MetadataEntry.Description(tag.Value),
        "XPSubject" or "Subject"
            => new MetadataEntry.Subject(tag.Value),
        "XPKeywords" or "Keywords"
            => new MetadataEntry.Keywords(tag.Value),
        "Category"
            => new MetadataEntry.Category(tag.Value),
        "Language"
            => new MetadataEntry.Language(tag.Value),
        "Make" or "Model" or "CreatorTool" or "Software" or "ProcessingSoftware" or "HostComputer"
            or "LensMake" or "LensModel" or "OriginatingProgram" or "Source"
            => Producer(tag),
        "Copyright"
            => new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.Exif),
        "InstanceID" or "DocumentID" or "OriginalDocumentID" or "ImageUniqueID"
            => new MetadataEntry.Identifier(tag.Value),
        "VersionID" or "Versions" or "History"
            => new MetadataEntry.DocumentVersion(tag.Value),
        "LinkedProfileName"
            => new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.IccProfile),
        "City" or "Country-PrimaryLocationName" or "Province-State" or "Sub-location"
            => new MetadataEntry.Location(tag.Key, tag.Value),
        _ => ToGroupedEntry(tag),
    };

    /// <summary>
    /// Joins key and value with a colon, so Make with value X becomes Make:X; a null value gives
    /// just the key.
    /// </summary>
    private static MetadataEntry.Producer Producer(MediaMetadataTag tag)
    {
        return new MetadataEntry.Producer(tag.Value == null ? tag.Key : tag.Key + ":" + tag.Value);
    }

    private static MetadataEntry ToGroupedEntry(MediaMetadataTag tag)
    {
        // Group names are matched exactly and case-sensitively; within EXIF only the GPS subgroup
        // is treated as location.
        switch (tag.GroupLevel1)
        {
            case "EXIF":
                if (tag.GroupLevel2 == "GPS")
                {
                    return new MetadataEntry.Location(tag.Key, tag.Value);
                }

                return new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.Exif);
            case "GeoTiff":
                return new MetadataEntry.Location(tag.Key, tag.Value);
            case "IPTC":
                return new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.Iptc);
            case "XMP":
                return new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.Xmp);
            case "MakerNotes":
                return new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.MakerNote);
            case "ICC_Profile":
                return new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.IccProfile);
            default:
                // Unknown groups keep their group path in the entry name: group levels A and B
                // with key K give A:B:K, and a null second level gives A:K.
                string name = new[] { tag.GroupLevel1, tag.GroupLevel2, tag.Key }.WhereNotNull().StringJoin(":");
                return new MetadataEntry.MediaTag(name, tag.Value, MetadataKind.CustomProperty);
        }
    }

    /// <summary>
    /// Compares tags by group path and key only, ignoring their values.
    /// </summary>
    private sealed class TagIdentityComparer : IEqualityComparer<MediaMetadataTag>
    {
        /// <summary>
        /// Shared stateless instance used for the remaining-tags dictionary in Clean.
        /// </summary>
        public static readonly TagIdentityComparer Instance = new TagIdentityComparer();

        /// <summary>
        /// Strings are compared with ==, which is ordinal and case-sensitive, and Value is
        /// deliberately left out.
        /// </summary>
        public bool Equals(MediaMetadataTag x, MediaMetadataTag y)
        {
            return x.GroupLevel1 == y.GroupLevel1
                && x.GroupLevel2 == y.GroupLevel2
                && x.GroupLevel3 == y.GroupLevel3
                && x.Key == y.Key;
        }

        /// <summary>
        /// Hashes the same four fields that Equals compares, keeping the hash consistent with
        /// equality.
        /// </summary>
        public int GetHashCode(MediaMetadataTag tag)
        {
            return (tag.GroupLevel1, tag.GroupLevel2, tag.GroupLevel3, tag.Key).GetHashCode();
        }
    }
}
