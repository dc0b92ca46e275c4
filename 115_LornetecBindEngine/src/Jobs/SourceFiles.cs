using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Linq;
using Lornetec.Bind.Worker.Contracts;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs
{

/// <summary>
/// Converts reads ConvertOptions.Formats while TypeOf reads the category sets, so an extension
/// found only in the former converts yet types Unknown.
/// </summary>
public static class SourceFiles
{
    /// <summary>
    /// TypeOf returns the first set holding the extension, so this order decides the type of an
    /// extension listed in more than one set.
    /// </summary>
    private static readonly (FileType Type, IReadOnlySet<string> Formats)[] Categories =
    [
        (FileType.Pdf, new HashSet<string> { "pdf" }),
        (FileType.Word, ConvertOptions.WordFormats),
        (FileType.Excel, ConvertOptions.CellFormats),
        (FileType.Powerpoint, ConvertOptions.SlideFormats),
        (FileType.Email, ConvertOptions.EmailFormats),
        (FileType.Image, ConvertOptions.ImageFormats),
    ];

    /// <summary>
    /// Every extension that converts, dotted, in ordinal order.
    /// </summary>
    public static IEnumerable<string> SupportedExtensions =>
        ConvertOptions.Formats.Order(StringComparer.Ordinal).Select(f => "." + f);

    /// <summary>
    /// The file type a name's extension gives; Unknown for any other extension.
    /// </summary>
    public static FileType TypeOf(string name)
    {
        // FormatOf lower-cases, so "Scan.PDF" is looked up as "pdf".
        var extension = FormatOf(name);
        foreach (var (type, formats) in Categories)
        {
            if (formats.Contains(extension))
            {
                return type;
            }
        }

        // Names without an extension land here too.
        return FileType.Unknown;
    }

    /// <summary>
    /// Whether names of this kind convert.
    /// </summary>
    public static bool Converts(string name) =>
        ConvertOptions.Formats.Contains(FormatOf(name));

    /// <summary>
    /// A name's kind: the extension, without the dot, in lower case.
    /// </summary>
    public static string FormatOf(string name) =>
        Path.GetExtension(name).TrimStart('.').ToLowerInvariant();

    /// <summary>
    /// Whether a name is of one of the types; any name when no type is given.
    /// </summary>
    public static bool Takes(IReadOnlyList<FileType> types, string name) =>
        types.Count == 0 || types.Contains(TypeOf(name));

    /// <summary>
    /// Whether a name matches the file mask, ignoring case; any name when there is no mask.
    /// </summary>
    public static bool Named(string? filter, string name) =>
        filter == null || FileSystemName.MatchesSimpleExpression(filter, name);
}
}
