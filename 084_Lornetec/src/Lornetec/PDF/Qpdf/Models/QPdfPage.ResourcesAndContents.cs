namespace Lornetec.PDF.Qpdf.Models;

public sealed partial class QPdfPage
{
    /// <summary>
    /// A copy of the page's (possibly inherited or shared) resource dictionary, set directly on this page,
    /// so edits made to it land on this page only.
    /// </summary>
    public QPdfDict CopyResourcesForEdit()
    {
        var copy = Dict.GetInheritedOrDefault<QPdfDict>("/Resources") is { } resources
            ? resources.Clone()
            : Ctx.CreateDict();
        Dict.ReplaceKey("/Resources", copy);
        return copy;
    }

    /// <summary>Replaces the page's /Contents (stream or array) with the one stream given.</summary>
    public void SetContents(QPdfStream contents) => Dict.ReplaceKey("/Contents", contents);
}
