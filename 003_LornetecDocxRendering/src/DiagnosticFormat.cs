namespace Lornetec.Docx.Rendering;

/// <summary>The picture formats render diagnostics are tallied under, from an image's content type.</summary>
internal static class DiagnosticFormat
{
    internal enum Kind
    {
        Emf,
        Wmf,
        Other,
    }

    public static Kind Classify(string? contentType) => contentType?.ToLowerInvariant() switch
    {
        "image/x-emf" or "image/emf" or "application/x-msmetafile" => Kind.Emf,
        "image/x-wmf" or "image/wmf" or "windows/metafile" => Kind.Wmf,
        _ => Kind.Other,
    };

    public static string Name(Kind kind) => kind switch
    {
        Kind.Emf => "EMF",
        Kind.Wmf => "WMF",
        _ => "metafile",
    };
}
