namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class FileExtensions
{
    /// <summary>
    /// Extensions of the image types the comparison accepts when OCR is available, e.g. "png", beside
    /// <see cref="SupportedDocumentExtensions"/>.
    /// </summary>
    public static IReadOnlyList<string> SupportedImageExtensions { get; } =
        new[] { "png", "jpg", "jpeg", "gif", "bmp", "tif", "tiff" };

    /// <summary>
    /// Whether the path's extension is one of <see cref="SupportedImageExtensions"/>, in any letter
    /// case; the file need not exist.
    /// </summary>
    public static bool IsSupportedImage(this string path)
    {
        return path.GetExtension().ExtensionIsSupportedImage();
    }

    /// <summary>
    /// Whether the extension ("png", ".PNG") is one of <see cref="SupportedImageExtensions"/>, with or
    /// without the leading dot, in any letter case; null or empty gives false.
    /// </summary>
    public static bool ExtensionIsSupportedImage(this string? fileExtension)
    {
        if (string.IsNullOrEmpty(fileExtension))
            return false;

        var extension = fileExtension.TrimStart('.');
        return SupportedImageExtensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
    }
}
