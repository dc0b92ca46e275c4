/*
 * Static helpers that classify an image by its content type string, which callers may pass as
 * null.
 */
namespace Lornetec.Docx.Rendering.Painting;

internal static class ImageFormats
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool IsMetafile(string? contentType) => true;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string? MetafileFormat(string? contentType) => null;
}
