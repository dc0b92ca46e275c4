namespace Lornetec.Utilities.NetStandard.Extensions;

public static class FileExtensionsUtils
{
    /// <summary>
    /// True when the extension is "pdf" in any letter case, with or without the leading dot
    /// (".pdf", "PDF"); null or empty gives false.
    /// </summary>
    public static bool ExtensionIsPdf(this string? fileExtension)
    {
        if (string.IsNullOrEmpty(fileExtension))
            return false;

        return string.Equals(fileExtension.TrimStart('.'), "pdf", StringComparison.OrdinalIgnoreCase);
    }
}
