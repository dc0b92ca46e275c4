using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Resolves embedded font face binaries from the package font table.
/// </summary>
internal static class EmbeddedFontLoader
{
    private const int MaxEmbeddedFontPartBytes = 32 * 1024 * 1024;

    /// <summary>
    /// Loads and deobfuscates embedded font faces for a parsed root font table part.
    /// </summary>
    /// <param name="fontTablePart">
    /// The main document font table part, or <see langword="null"/> for non-DOCX input.
    /// </param>
    /// <param name="embedTrueTypeFonts">
    /// <see langword="true"/> when the root font settings request embedded font mode.
    /// </param>
    /// <returns>
    /// Family-keyed embedded faces. Missing or unreadable relationships are skipped.
    /// </returns>
    public static IReadOnlyDictionary<string, EmbeddedFontFaces> Load(
        FontTablePart? fontTablePart,
        bool embedTrueTypeFonts)
    {
        // Embedded faces are only returned when the font settings ask for embedded mode; without a
        // font table there is nothing to resolve.
        if (fontTablePart is null || !embedTrueTypeFonts)
        {
            return ReadOnlyDictionary<string, EmbeddedFontFaces>.Empty;
        }

        var fontRefs = FontTableReader.ReadEmbeddedFontRefs(fontTablePart.Fonts);
        if (fontRefs.Count == 0)
        {
            return ReadOnlyDictionary<string, EmbeddedFontFaces>.Empty;
        }

        // Family keys compare case-insensitively, so "Arial" and "ARIAL" land in one entry and the
        // later one wins.
        var resolved = new Dictionary<string, EmbeddedFontFaces>(StringComparer.OrdinalIgnoreCase);
        foreach (var (family, faceRefs) in fontRefs)
        {
            var faces = new Dictionary<FontFaceStyle, byte[]>();
            foreach (var (style, faceRef) in faceRefs)
            {
                var bytes = TryLoadFace(fontTablePart, faceRef);
                if (bytes is not null)
                {
                    faces[style] = bytes;
                }
            }

            // A family with no loadable face is left out rather than stored with an empty face
            // map.
            if (faces.Count > 0)
            {
                resolved[family] = new EmbeddedFontFaces { Family = family, Faces = faces };
            }
        }

        // Callers get the shared empty instance whenever nothing resolved, the same as the early
        // exits.
        return resolved.Count == 0
            ? ReadOnlyDictionary<string, EmbeddedFontFaces>.Empty
            : resolved;
    }

    private static byte[]? TryLoadFace(FontTablePart fontTablePart, EmbeddedFontRef faceRef)
    {
        try
        {
            // GetPartById throws when this font table is missing the embed relationship; treat as no face.
            if (fontTablePart.GetPartById(faceRef.RelationshipId) is not FontPart fontPart)
            {
                return null;
            }

            using var stream = fontPart.GetStream(System.IO.FileMode.Open, System.IO.FileAccess.Read);
            var encrypted = BoundedPartReader.TryReadAll(
                stream,
                MaxEmbeddedFontPartBytes);
            // A null read result from the bounded reader skips the face before any key is applied.
            return encrypted is null
                ? null
                : FontObfuscation.TryDeobfuscate(encrypted, faceRef.FontKey);
        }
        catch (Exception exception) when (IsRelationshipOrPackageReadFailure(exception))
        {
            return null;
        }
    }

    /// <summary>
    /// Only package, relationship and IO failures become a missing face; any other exception still
    /// propagates.
    /// </summary>
    private static bool IsRelationshipOrPackageReadFailure(Exception exception)
    {
        return exception
            is ArgumentOutOfRangeException
            or KeyNotFoundException
            or OpenXmlPackageException
            or InvalidOperationException
            or IOException
            or FileFormatException
            or InvalidDataException;
    }
}
