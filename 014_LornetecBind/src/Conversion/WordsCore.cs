using Lornetec.Docx.Common;

namespace Lornetec.Bind.Conversion;

/// <summary>
/// Aspose.Words settings shared by the Word, HTML, RTF and image conversions.
/// </summary>
internal static class WordsCore
{
    /// <summary>
    /// Linked resources pass the <see cref="LinkedResourcePolicy"/> gate, relative links grounded against the
    /// input's folder; with no input file (HTML or RTF from memory) only absolute links and data URLs can pass.
    /// </summary>
    public static global::Aspose.Words.Loading.IResourceLoadingCallback ResourceLoading(string? input) =>
        new FolderResourceCallback(input is null ? null : LinkedResourcePolicy.FolderOf(input));

    /// <summary>The PDF save options every Words conversion starts from.</summary>
    public static global::Aspose.Words.Saving.PdfSaveOptions PdfOptions() => new();

    private sealed class FolderResourceCallback(string? folder) : global::Aspose.Words.Loading.IResourceLoadingCallback
    {
        // Uri is used, or OriginalUri when Uri is empty. Skip blocks the resource; Default lets
        // Aspose load it normally.
        public global::Aspose.Words.Loading.ResourceLoadingAction ResourceLoading(global::Aspose.Words.Loading.ResourceLoadingArgs args) =>
            LinkedResourcePolicy.MayLoad(string.IsNullOrEmpty(args.Uri) ? args.OriginalUri : args.Uri, folder)
                ? global::Aspose.Words.Loading.ResourceLoadingAction.Default
                : global::Aspose.Words.Loading.ResourceLoadingAction.Skip;
    }
}
