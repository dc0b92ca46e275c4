using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Loads an embedded picture's bytes from an OpenXML package part and builds an <see cref="ImageRef"/>.
/// </summary>
internal static class ImageLoader
{
    /// <summary>
    /// The limit is checked against each part's full byte count, which is 128 × 1024 × 1024 =
    /// 134,217,728 bytes.
    /// </summary>
    private const int MaxPartMegabytes = 128;

    /// <summary>
    /// Per-part cache of built images, so a picture referenced more than once is read only once.
    /// </summary>
    private static readonly ConditionalWeakTable<ImagePart, ImageRef> ImageRefCache = new();

    /// <summary>
    /// Resolves <paramref name="embed"/> against <paramref name="storyPart"/> and returns the image,
    /// or <c>null</c> after recording a diagnostic when it cannot be used.
    /// </summary>
    public static Model.ImageRef? LoadImage(
        string embed, OpenXmlPart storyPart, string sourcePath, List<Diagnostic> diagnostics,
        ImageAnchoring anchoring = ImageAnchoring.Floating,
        ImageFallback fallback = ImageFallback.Placeholder)
    {
        // The placement and fallback choices affect only the diagnostic code and message; every
        // failure path still returns null.
        var what = anchoring == ImageAnchoring.Floating ? "floating-image" : "image";
        var outcome = fallback == ImageFallback.Placeholder
            ? "a placeholder frame at its declared extent is used"
            : "it was dropped";

        if (embed is null)
        {
            diagnostics.Add(new Diagnostic(
                what + "-missing",
                DiagnosticSeverity.Warning,
                "Image has no embedded picture reference; " + outcome + ".",
                sourcePath));
            return null;
        }

        ImagePart imagePart;
        try
        {
            // Only relationships owned by the story part are searched, so an id from a header must
            // be resolved against that header part and not the main part.
            if (storyPart.Parts.FirstOrDefault(part => part.RelationshipId == embed).OpenXmlPart is not ImagePart image)
            {
                diagnostics.Add(new Diagnostic(
                    what + "-missing",
                    DiagnosticSeverity.Warning,
                    $"Image relationship '{embed}' did not resolve to an image part; {outcome}.",
                    sourcePath));
                return null;
            }

            imagePart = image;
        }
        catch (Exception ex) when (IsPackageException(ex))
        {
            // Resolving the relationship walks the package's part graph, which can throw for a
            // malformed package.
            diagnostics.Add(new Diagnostic(
                what + "-unreadable",
                DiagnosticSeverity.Warning,
                $"Image relationship '{embed}' could not be resolved in the package " +
                $"({ex.GetType().Name}); {outcome}.",
                sourcePath));
            return null;
        }

        // The content type is checked before any bytes are read, so an unsupported format never
        // costs a part read.
        if (!IsRasterOrVector(imagePart.ContentType))
        {
            diagnostics.Add(new Diagnostic(
                what + "-format-unsupported",
                DiagnosticSeverity.Warning,
                $"Image format '{imagePart.ContentType}' cannot be rendered; {outcome}.",
                sourcePath));
            return null;
        }

        try
        {
            if (CachedImage(imagePart) is { } imageRef)
            {
                return imageRef;
            }

            diagnostics.Add(new Diagnostic(
                what + "-unreadable",
                DiagnosticSeverity.Warning,
                $"Image part for relationship '{embed}' exceeds the {MaxPartMegabytes} MB " +
                $"part limit; {outcome}.",
                sourcePath));
            return null;
        }
        catch (Exception ex) when (IsPackageException(ex))
        {
            diagnostics.Add(new Diagnostic(
                what + "-unreadable",
                DiagnosticSeverity.Warning,
                $"Image part for relationship '{embed}' could not be read " +
                $"({ex.GetType().Name}); {outcome}.",
                sourcePath));
            return null;
        }
    }

    /// <summary>
    /// Only package and IO failures become diagnostics; any other exception propagates to the
    /// caller.
    /// </summary>
    private static bool IsPackageException(Exception ex) =>
        ex is IOException
            or InvalidDataException
            or FileFormatException
            or OpenXmlPackageException
            or InvalidOperationException;

    /// <summary>
    /// The <see cref="ImageRef"/> built from an image part's bytes, cached on the part, or
    /// <c>null</c> when the part exceeds the size limit.
    /// </summary>
    private static ImageRef? CachedImage(ImagePart imagePart)
    {
        // A cache hit skips the size check entirely, because only a part that passed the limit is
        // ever stored.
        if (ImageRefCache.TryGetValue(imagePart, out var cached))
        {
            return cached;
        }

        using var stream = imagePart.GetStream();
        var readBytes = BoundedPartReader.TryReadAll(stream, MaxPartMegabytes * 1024 * 1024);
        if (readBytes is null)
        {
            return null;
        }

        // GetValue keeps whichever entry arrives first if two callers race, so every caller of one
        // part shares a single ImageRef.
        return ImageRefCache.GetValue(imagePart, part => new ImageRef(readBytes, part.ContentType));
    }

    /// <summary>Image content types that can be rendered; everything else is reported as unsupported.</summary>
    private static bool IsRasterOrVector(string contentType) => contentType switch
    {
        "image/png" or "image/jpg" or "image/gif" or "image/bmp" or "image/emf"
            or "image/wmf" or "image/jpeg" or "image/webp" or "image/x-ms-bmp"
            or "image/x-emf" or "image/x-wmf" => true,
        _ => false,
    };

    public enum ImageAnchoring
    {
        Inline = 0,
        Floating = 1,
    }

    public enum ImageFallback
    {
        Placeholder = 0,
        Dropped = 1,
    }
}
