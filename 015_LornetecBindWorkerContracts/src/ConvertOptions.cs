using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lornetec.Bind.Worker.Contracts;

/// <summary>
/// The convert task's contract: the formats, the kind each submits under,
/// its budget, its pinned libraries and the S1 cache key.
/// </summary>
public static class ConvertOptions
{
    /// <summary>
    /// One pin. Bump on any S1 output change: it is part of every S1 key.
    /// </summary>
    public const int Revision = 4;

    public const string Format = "format";
    public const string ManifestSuffix = ".parts.json";

    public const string PermissionsRemoved = "permissionsRemoved";
    public const string HiddenContent = "hiddenContent";
    public const string MarkupShown = "markupShown";

    public static readonly IReadOnlySet<string> WordFormats = Of("doc", "docx", "docm", "dot", "dotx", "dotm", "rtf", "odt");
    public static readonly IReadOnlySet<string> CellFormats = Of("xls", "xlsx", "xlsm", "xlsb", "ods", "csv");
    public static readonly IReadOnlySet<string> SlideFormats = Of("ppt", "pptx", "pptm", "pps", "ppsx", "odp");
    public static readonly IReadOnlySet<string> EmailFormats = Of("msg", "eml");
    public static readonly IReadOnlySet<string> ImageFormats = Of("png", "jpg", "jpeg", "gif", "bmp", "tif", "tiff");
    /// <summary>
    /// Email formats count as office formats, so msg and eml submit under convert.office.
    /// </summary>
    public static readonly IReadOnlySet<string> OfficeFormats =
        Of([.. WordFormats, .. CellFormats, .. SlideFormats, .. EmailFormats]);
    public static readonly IReadOnlySet<string> TextFormats = Of("txt", "text", "log");
    /// <summary>
    /// The union of every set KindFor maps, so each member of Formats has a non-null kind.
    /// </summary>
    public static readonly IReadOnlySet<string> Formats = Of(["pdf", .. OfficeFormats, .. ImageFormats, .. TextFormats]);

    /// <summary>
    /// Ordinal comparison, so a format must already be lowercase: "DOCX" is in no set, and KindFor
    /// returns null for it.
    /// </summary>
    private static HashSet<string> Of(params string[] formats) => new(formats, StringComparer.Ordinal);

    /// <summary>The kind a format submits under, or null if not ours.</summary>
    public static string? KindFor(string format) => format switch
    {
        "pdf" => "convert.pdf",
        _ when OfficeFormats.Contains(format) || ImageFormats.Contains(format) => "convert.office",
        _ when TextFormats.Contains(format) => "convert.text",
        _ => null,
    };

    /// <summary>
    /// A task's time budget by kind: a flat minimum plus a rate per MiB
    /// (per 3000 bytes on the text path).
    /// </summary>
    public static TimeSpan Deadline(string kind, long bytes) => kind switch
    {
        "convert.office" => TimeSpan.FromSeconds(60 + 6 * (bytes / 1048576.0)),
        "convert.text" => TimeSpan.FromSeconds(30 + 0.5 * Math.Ceiling(bytes / 3000.0)),
        "convert.pdf" => TimeSpan.FromSeconds(10 + bytes / 1048576.0),
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "not a convert kind"),
    };

    /// <summary>
    /// Every library the S1 bytes are derived under; each one's version is
    /// part of the S1 key.
    /// </summary>
    public static IReadOnlyList<string> Libraries(string kind) => kind switch
    {
        "convert.office" => ["aspose.words", "aspose.cells", "aspose.slides", "docx-layout", "qpdf",
            "mimekit", "openmcdf"],
        "convert.text" => ["docx-layout"],
        "convert.pdf" => ["qpdf"],
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "not a convert kind"),
    };

    /// <summary>
    /// The S1 cache key: source content hash, kind, Revision, the pinned
    /// libraries, and every option but the output folder, in ordinal order.
    /// </summary>
    public static string S1Key(string s0Hash, string kind,
        IReadOnlyDictionary<string, string> libraryVersions,
        IReadOnlyDictionary<string, string> options)
    {
        // Fields are newline-separated after an "s1" tag. Revision is written in invariant culture
        // so the key doesn't vary with the host's locale.
        var key = new StringBuilder("s1\n").Append(s0Hash)
            .Append('\n').Append(kind)
            .Append('\n').Append(Revision.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // Order follows Libraries(kind), not the dictionary, so the same versions always give the
        // same text. An unknown kind throws here.
        foreach (var library in Libraries(kind))
        {
            // A library with no version given is written as "?" rather than throwing. For pdf this
            // line reads ";qpdf=" plus the version.
            key.Append(';').Append(library).Append('=')
                .Append(libraryVersions.GetValueOrDefault(library, "?"));
        }
        // outDir is left out so the same input sent to different folders shares one key. The
        // ordinal sort makes the key independent of the options' enumeration order.
        foreach (var (name, value) in options.Where(o => o.Key != "outDir").OrderBy(o => o.Key, StringComparer.Ordinal))
        {
            key.Append('\n').Append(name).Append('=').Append(value);
        }
        // Hashing fixes the key at 64 lowercase hex, however many options there are.
        return Sha256Hex.Of(Encoding.UTF8.GetBytes(key.ToString()));
    }
}
