/*
 * Scans and cleans image metadata by writing the incoming bytes to a temporary file and driving an
 * ExifTool wrapper against it. Scan lists every tag that survives the noise filter as a report
 * entry. Clean sorts tags by the policy's action and runs bulk clearing, then a per-tag retry for
 * leftovers, then PNG chunk stripping, then string replacements. It then re-reads the file to
 * report what actually happened to each tag. The tag lists from before and after cleaning are
 * matched by group levels and key through MetadataTagIdentityComparer, and the final temporary
 * file is copied into the returned stream.
 */
namespace Lornetec.Sweeper.Engine.Cleaners;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Sweeper.Engine.Media;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

internal sealed class ImageCleaner : ICleaner
{
    /// <summary>
    /// Group paths treated as noise when the tag's joined group levels start with one of these,
    /// compared case-insensitively. For example, levels "File" and "System" join to "File:System"
    /// and match "File:", while a lone "File" does not match.
    /// </summary>
    private static readonly HashSet<string> NoiseGroupPrefixes = new(StringComparer.OrdinalIgnoreCase)
    {
        "ExifTool",
        "File:",
        "GIF:Image",
        "PNG:Image",
        "RIFF",
        "PNG:PNG-pHYs",
        "JFIF",
        "EXIF:IFD0:Image",
        "Composite",
        "EXIF:IFD1",
        "EXIF:InteropIFD",
        "APP14",
        "MPEG",
    };

    /// <summary>
    /// Tag keys treated as noise regardless of group, matched case-insensitively, unless the key
    /// also appears in RemovableDisclosureKeys.
    /// </summary>
    private static readonly HashSet<string> NoiseKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "ImageSize",
        "Megapixels",
        "WhitePoint",
        "EmbeddedJPG",
        "EmbeddedPNG",
        "ImageWidth",
        "ImageHeight",
        "BitDepth",
        "BitsPerSample",
        "SamplesPerPixel",
        "SampleFormat",
        "ColorComponents",
        "ColorType",
        "PhotometricInterpretation",
        "PlanarConfiguration",
        "Compression",
        "EncodingProcess",
        "Filter",
        "Interlace",
        "FillOrder",
        "Orientation",
        "RowsPerStrip",
        "StripOffsets",
        "StripByteCounts",
        "SubfileType",
        "ExtraSamples",
        "PageNumber",
        "XResolution",
        "YResolution",
        "ResolutionUnit",
        "PixelsPerUnitX",
        "PixelsPerUnitY",
        "PixelUnits",
        "JFIFVersion",
        "ColorSpace",
        "WhitePointX",
        "WhitePointY",
        "RedX",
        "RedY",
        "GreenX",
        "GreenY",
        "BlueX",
        "BlueY",
        "Gamma",
        "PrimaryChromaticities",
        "SignificantBits",
        "Palette",
        "Transparency",
        "BackgroundColor",
        "YCbCrPositioning",
        "YCbCrSubSampling",
        "YCbCrCoefficients",
        "SRGBRendering",
        "ProfileName",
        "AppleDataOffsets",
        "ExifByteOrder",
        "MakerNoteByteOrder",
        "ExifVersion",
        "ComponentsConfiguration",
        "ExifImageWidth",
        "ExifImageHeight",
        "ThumbnailOffset",
        "ThumbnailLength",
        "CurrentIPTCDigest",
        "IPTCDigest",
        "ProfileFileSignature",
        "ColorPrimaries",
        "TransferCharacteristics",
        "MatrixCoefficients",
        "VideoFullRangeFlag",
        "ApplicationRecordVersion",
        "EnvelopeRecordVersion",
        "CodedCharacterSet",
        "XMPToolkit",
        "LayerCount",
        "LayerRectangles",
        "LayerBlendModes",
        "LayerOpacities",
        "LayerVisible",
        "LayerNames",
        "LayerUnicodeNames",
        "LayerColors",
        "LayerModifyDates",
        "SlicesGroupName",
        "NumSlices",
        "PhotoshopThumbnail",
        "GlobalAngle",
        "GlobalAltitude",
        "URL_List",
        "PixelAspectRatio",
        "HasRealMergedData",
        "WriterName",
        "ReaderName",
        "AlphaChannelsNames",
        "DisplayedUnitsX",
        "DisplayedUnitsY",
        "PrintStyle",
        "PrintPosition",
        "PrintScale",
        "ChannelColorSpace",
        "ChannelColorData",
        "ChannelOpacity",
        "ChannelColorIndicates",
    };

    /// <summary>
    /// Keys that are never noise: IsNoise checks this set first, so a key here is kept even when
    /// its group would match a noise prefix.
    /// </summary>
    private static readonly HashSet<string> RemovableDisclosureKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "LinkedProfileName",
        "Comment",
        "Source",
        "Disclaimer",
        "Software",
        "ProcessingSoftware",
        "HostComputer",
        "LensMake",
        "LensModel",
        "Artist",
        "Copyright",
        "ImageDescription",
        "UserComment",
        "XPAuthor",
        "XPTitle",
        "XPSubject",
        "XPKeywords",
        "XPComment",
        "ImageUniqueID",
        "DateTimeOriginal",
        "ModifyDate",
        "CreateDate",
        "Make",
        "Model",
        "Title",
        "Description",
    };

    /// <summary>
    /// Created on the first GetExifTool call, so constructing the cleaner does not start the tool.
    /// </summary>
    private readonly Lazy<ExifToolWrapper> exifTool;

    public ImageCleaner(Lazy<ExifToolWrapper> exifTool)
    {
        this.exifTool = exifTool;
    }

    /// <summary>
    /// Reports no access issues: the iterator ends without yielding anything.
    /// </summary>
    public IEnumerable<IssueItem> CheckAccess(IPasswordResolver passwords, ResourceNode path, Stream stream)
    {
        yield break;
    }

    /// <summary>
    /// Any exception not handled inside, including read or temp-file failures, becomes a single
    /// LoadFailure issue for the path.
    /// </summary>
    public void Scan(Config config, ScanReportBuilder report, ResourceNode path, Stream stream)
    {
        try
        {
            // The whole stream is buffered because it is both sniffed for its format and written
            // to a temporary file.
            byte[] bytes = stream.ReadFully();
            FileName fileName = GetFileName(path, bytes);
            using var tempFile = TempFileFactory.Default.FromBytes(fileName, bytes).AsDisposable();
            ExifToolWrapper tool = this.GetExifTool();
            List<MediaMetadataTag> tags;
            try
            {
                tags = tool.FetchMetadata(tempFile.FilePath.ToString());
            }
            catch (ExifToolException exception) when (IsUnsupportedFormat(exception.Message))
            {
                report.Add(path, new Issue.UnsupportedFile());
                return;
            }

            foreach (MediaMetadataTag tag in tags)
            {
                if (IsNoise(tag))
                {
                    continue;
                }

                report.Add(path, ToMetadataEntry(tag));
            }
        }
        catch (Exception exception)
        {
            report.Add(path, new Issue.LoadFailure(exception.Message));
        }
    }

    /// <summary>
    /// Unlike Scan, this method has no catch-all, so unexpected exceptions reach the caller. Each
    /// early-failure path rewinds and returns the original source, because ReadFully left it at its
    /// end.
    /// </summary>
    public Stream Clean(Config config, CleaningReportBuilder report, ResourceNode path, Stream source)
    {
        byte[] bytes = source.ReadFully();
        FileName fileName = GetFileName(path, bytes);

        using var tempFile = TempFileFactory.Default.FromBytes(fileName, bytes).AsDisposable();
        ExifToolWrapper tool = this.GetExifTool();
        List<MediaMetadataTag> tags;
        try
        {
            tags = tool.FetchMetadata(tempFile.FilePath.ToString());
        }
        catch (ExifToolException exception) when (IsUnsupportedFormat(exception.Message))
        {
            report.Add(path, new Issue.UnsupportedFile());
            source.Position = 0;
            return source;
        }

        // allMeaningfulTags holds every non-noise tag. removeOnlyTags holds tags whose action is
        // neither Remove nor StringReplace, such as Preserve. stringReplaceTags pairs each
        // StringReplace tag with its replacement value. hasRemoveActions is set when any tag is
        // Remove or StringReplace, and only then is clearing attempted.
        var allMeaningfulTags = new List<MediaMetadataTag>();
        var removeOnlyTags = new List<MediaMetadataTag>();
        var stringReplaceTags = new List<(MediaMetadataTag Tag, string Replacement)>();
        bool hasRemoveActions = false;

        foreach (MediaMetadataTag tag in tags)
        {
            if (IsNoise(tag))
            {
                continue;
            }

            allMeaningfulTags.Add(tag);

            MetadataEntry entry = ToMetadataEntry(tag);
            CleaningAction action = config.Policy.GetAction(path, entry.Kind);
            switch (action)
            {
                case CleaningAction.Remove:
                    hasRemoveActions = true;
                    break;
                case CleaningAction.StringReplace replace:
                    // StringReplace also sets hasRemoveActions, so the old value is cleared first
                    // and the replacement written afterwards.
                    hasRemoveActions = true;
                    stringReplaceTags.Add((tag, replace.Value));
                    break;
                default:
                    removeOnlyTags.Add(tag);
                    break;
            }
        }

        if (hasRemoveActions)
        {
            // The clearing call receives the file path plus both the removeOnlyTags and
            // allMeaningfulTags lists. A failed response with a format-rejection warning is
            // reported as UnsupportedFile, and any other failure as EngineFailure.
            ExifToolResponse response = tool.ClearExifAll(tempFile.FilePath.ToString(), removeOnlyTags, allMeaningfulTags);
            if (!response.IsSuccess)
            {
                if (IsUnsupportedFormat(response.Warnings))
                {
                    report.Add(path, new Issue.UnsupportedFile());
                    source.Position = 0;
                    return source;
                }

                report.Add(path, new Issue.EngineFailure(response.Warnings));
                source.Position = 0;
                return source;
            }

            // The file is re-read to find non-noise tags that are still present and are not in
            // removeOnlySet. Those get a second, per-tag clearing pass.
            List<MediaMetadataTag> afterClearAll = tool.FetchMetadata(tempFile.FilePath.ToString());
            // This set uses MediaMetadataTag's own equality, not MetadataTagIdentityComparer, to
            // match re-read tags against removeOnlyTags.
            var removeOnlySet = new HashSet<MediaMetadataTag>(removeOnlyTags);
            List<MediaMetadataTag> stillPresent = afterClearAll
                .Where(t => !IsNoise(t) && !removeOnlySet.Contains(t))
                .ToList();
            if (stillPresent.Count > 0)
            {
                ExifToolResponse perTagResponse = tool.ClearExifPerTag(tempFile.FilePath.ToString(), stillPresent);
                if (!perTagResponse.IsSuccess)
                {
                    report.Add(path, new Issue.EngineFailure(perTagResponse.Warnings));
                    source.Position = 0;
                    return source;
                }
            }
        }

        // The check uses the original path's extension, not the sniffed one. The stripped bytes
        // replace the temp file only when TryStrip succeeds and returns a non-empty array;
        // otherwise the file is left as the tool wrote it.
        if (path.FilePath.Extension.IsPng()
            && PngChunkStripper.TryStrip(File.ReadAllBytes(tempFile.FilePath!), out byte[] strippedPng)
            && strippedPng.Length > 0)
        {
            File.WriteAllBytes(tempFile.FilePath!, strippedPng);
        }

        // A failed replacement is reported as EngineFailure, but cleaning continues and the partly
        // cleaned file is still returned.
        if (stringReplaceTags.Count > 0)
        {
            ExifToolResponse response = tool.SetExifTags(tempFile.FilePath.ToString(), stringReplaceTags);
            if (!response.IsSuccess)
            {
                report.Add(path, new Issue.EngineFailure(response.Warnings));
            }
        }

        // This final re-read is the ground truth for reporting. Entries are keyed by group levels
        // and key only, so a tag whose value changed still matches its original entry.
        List<MediaMetadataTag> afterStringReplace = tool.FetchMetadata(tempFile.FilePath.ToString());
        var valuesAfterWrite = new Dictionary<MediaMetadataTag, string?>(
            MetadataTagIdentityComparer.Instance);
        foreach (MediaMetadataTag item in afterStringReplace)
        {
            valuesAfterWrite[item] = item.Value;
        }

        // Each set collects the kinds whose policy could not be honoured. preservedByNoop gets
        // kinds that were Preserve but vanished anyway. replacedUnsupported gets kinds that were
        // StringReplace but vanished. removedUnsupported gets kinds that were Remove but survived.
        var preservedByNoop = new HashSet<MetadataKind>();
        var replacedUnsupported = new HashSet<MetadataKind>();
        var removedUnsupported = new HashSet<MetadataKind>();

        foreach (MediaMetadataTag tag in tags)
        {
            if (IsNoise(tag))
            {
                continue;
            }

            MetadataEntry entry = ToMetadataEntry(tag);
            CleaningAction action = config.Policy.GetAction(path, entry.Kind);

            // A tag absent after all writes is reported as removed, whatever the policy asked for.
            if (!valuesAfterWrite.TryGetValue(tag, out _))
            {
                report.Add(path, entry, new CleaningAction.Remove());
                switch (action)
                {
                    case CleaningAction.Preserve:
                        preservedByNoop.Add(entry.Kind);
                        break;
                    case CleaningAction.StringReplace:
                        replacedUnsupported.Add(entry.Kind);
                        break;
                }
            }
            else
            {
                // A surviving StringReplace tag is reported as replaced without comparing its new
                // value to the replacement.
                if (action is CleaningAction.StringReplace replace)
                {
                    report.Add(path, ToMetadataEntry(tag), replace);
                }
                else
                {
                    report.Add(path, entry, new CleaningAction.Preserve());
                    if (action is CleaningAction.Remove)
                    {
                        removedUnsupported.Add(entry.Kind);
                    }
                }
            }
        }

        // One LimitedPolicySupport issue is added per action kind, listing every affected kind at
        // once rather than one issue per tag.
        if (preservedByNoop.Count > 0)
        {
            report.Add(path, new Issue.LimitedPolicySupport(CleaningActionKind.Preserve, preservedByNoop));
        }

        if (replacedUnsupported.Count > 0)
        {
            report.Add(path, new Issue.LimitedPolicySupport(CleaningActionKind.StringReplace, replacedUnsupported));
        }

        if (removedUnsupported.Count > 0)
        {
            report.Add(path, new Issue.LimitedPolicySupport(CleaningActionKind.Remove, removedUnsupported));
        }

        // The temp file is copied into memory before the method returns, because the using
        // declaration deletes or disposes it on exit.
        var output = new MemoryStream();
        using (var inputStream = File.OpenRead(tempFile.FilePath!))
        {
            inputStream.CopyTo(output);
        }

        output.Position = 0;
        return output;
    }

    /// <summary>
    /// The order of checks matters. Disclosure keys are kept first, then listed noise keys are
    /// dropped, then the group prefix decides. For example, key "Software" is kept even in a
    /// "File:" group, while "ImageWidth" is dropped in any group.
    /// </summary>
    private static bool IsNoise(MediaMetadataTag tag)
    {
        if (RemovableDisclosureKeys.Contains(tag.Key))
        {
            return false;
        }

        if (NoiseKeys.Contains(tag.Key))
        {
            return true;
        }

        // Group levels are joined with colons after WhereNotNull. For example, "EXIF", "IFD1" and
        // null give "EXIF:IFD1", which matches the "EXIF:IFD1" prefix.
        string groupPrefix = string.Join(
            ":",
            new[] { tag.GroupLevel1, tag.GroupLevel2, tag.GroupLevel3 }.WhereNotNull());
        return NoiseGroupPrefixes.Any(prefix => groupPrefix.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An empty message returns false at once. Otherwise it is a case-insensitive substring match
    /// on any of three rejection phrases.
    /// </summary>
    private static bool IsUnsupportedFormat(string message)
    {
        if (message.Length == 0)
        {
            return false;
        }

        return message.Contains("Not a valid", StringComparison.OrdinalIgnoreCase)
            || message.Contains("File format error", StringComparison.OrdinalIgnoreCase)
            || message.Contains("Unknown file type", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gives the temporary copy an extension matching its content, based on at most the first 8
    /// bytes. A file shorter than 8 bytes is sniffed on what it has.
    /// </summary>
    private static FileName GetFileName(ResourceNode path, byte[] bytes)
    {
        FileName original = path.FilePath.Name;

        int headerLength = Math.Min(8, bytes.Length);
        FileExtension detected = ImageFormatSniffer.Detect(bytes.AsSpan(0, headerLength));
        // If sniffing finds nothing, or finds the extension the name already has, the original
        // name is kept.
        if (detected == FileExtension.None)
        {
            return original;
        }

        if (detected == original.Extension)
        {
            return original;
        }

        // A sniffed Jpeg keeps a name ending in Jpg rather than renaming it. Any other mismatch,
        // such as JPEG bytes named with a Png extension, swaps in the detected extension.
        if (detected == FileExtension.Jpeg && original.Extension == FileExtension.Jpg)
        {
            return original;
        }

        return original.WithExtension(detected);
    }

    private ExifToolWrapper GetExifTool() => this.exifTool.Value;

    /// <summary>
    /// Keys are matched by the switch with case-sensitive ordinal comparison, unlike the
    /// case-insensitive noise sets. A key not listed falls through to routing by group.
    /// </summary>
    private static MetadataEntry ToMetadataEntry(MediaMetadataTag tag)
    {
        switch (tag.Key)
        {
            case "DateTimeOriginal":
            case "CreateDate":
            case "GPSDateStamp":
            case "DateCreated":
            case "DigitalCreationDate":
                return new MetadataEntry.CreatedDate(tag.Value);
            case "ModifyDate":
            case "MetadataDate":
                return new MetadataEntry.ModifiedDate(tag.Value);
            case "Artist":
            case "XPAuthor":
            case "By-line":
            case "Creator":
            case "Author":
            case "Photographer":
            case "OwnerName":
            case "ArtworkCreator":
            case "ImageCreatorName":
                return new MetadataEntry.Author(tag.Value);
            case "XPTitle":
            case "ObjectName":
            case "Title":
            case "Headline":
                return new MetadataEntry.Title(tag.Value);
            case "ImageDescription":
            case "XPComment":
            case "UserComment":
            case "Caption-Abstract":
            case "Description":
            case "Comments":
            case "Comment":
            case "Disclaimer":
                return new MetadataEntry.Description(tag.Value);
            case "XPSubject":
            case "Subject":
                return new MetadataEntry.Subject(tag.Value);
            case "XPKeywords":
            case "Keywords":
                return new MetadataEntry.Keywords(tag.Value);
            case "Category":
                return new MetadataEntry.Category(tag.Value);
            case "Language":
                return new MetadataEntry.Language(tag.Value);
            case "Make":
            case "Model":
            case "CreatorTool":
            case "Software":
            case "ProcessingSoftware":
            case "HostComputer":
            case "LensMake":
            case "LensModel":
            case "OriginatingProgram":
            case "Source":
                return Producer(tag);
            case "Copyright":
                return new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.Exif);
            case "InstanceID":
            case "DocumentID":
            case "OriginalDocumentID":
            case "ImageUniqueID":
                return new MetadataEntry.Identifier(tag.Value);
            case "VersionID":
            case "Versions":
            case "History":
                return new MetadataEntry.DocumentVersion(tag.Value);
            case "LinkedProfileName":
                return new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.IccProfile);
            case "City":
            case "Country-PrimaryLocationName":
            case "Province-State":
            case "Sub-location":
                return new MetadataEntry.Location(tag.Key, tag.Value);
            default:
                return DefaultGroupRouting(tag);
        }
    }

    /// <summary>
    /// The value is appended after a colon when present. For example, "Software" with value
    /// "Editor" gives "Software:Editor", and a null value gives just "Software".
    /// </summary>
    private static MetadataEntry.Producer Producer(MediaMetadataTag tag)
    {
        return new MetadataEntry.Producer(tag.Value is null ? tag.Key : tag.Key + ":" + tag.Value);
    }

    /// <summary>
    /// Cases are tried in order, so an "EXIF" tag whose second level is "GPS" becomes a Location.
    /// Other EXIF tags reach the plain Exif case.
    /// </summary>
    private static MetadataEntry DefaultGroupRouting(MediaMetadataTag tag)
    {
        switch (tag.GroupLevel1)
        {
            case "EXIF" when tag.GroupLevel2 == "GPS":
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
            case "EXIF":
                return new MetadataEntry.MediaTag(tag.Key, tag.Value, MetadataKind.Exif);
            default:
                // Unknown groups become custom properties named by their path. For example, level
                // one "A", level two null and key "K" give "A:K", with level three left out.
                string groupPath = string.Join(
                    ":",
                    new[]
                    {
                        tag.GroupLevel1,
                        tag.GroupLevel2,
                        tag.Key,
                    }.WhereNotNull());

                return new MetadataEntry.MediaTag(groupPath, tag.Value, MetadataKind.CustomProperty);
        }
    }

    /// <summary>
    /// Identifies a tag by its three group levels and key with ordinal equality, ignoring Value.
    /// The hash is built from the same four fields, so it stays consistent with Equals.
    /// </summary>
    private sealed class MetadataTagIdentityComparer : IEqualityComparer<MediaMetadataTag>
    {
        public static readonly MetadataTagIdentityComparer Instance = new();

        public bool Equals(MediaMetadataTag x, MediaMetadataTag y)
        {
            return x.GroupLevel1 == y.GroupLevel1
                && x.GroupLevel2 == y.GroupLevel2
                && x.GroupLevel3 == y.GroupLevel3
                && x.Key == y.Key;
        }

        public int GetHashCode(MediaMetadataTag tag)
        {
            return (tag.GroupLevel1, tag.GroupLevel2, tag.GroupLevel3, tag.Key).GetHashCode();
        }
    }
}
