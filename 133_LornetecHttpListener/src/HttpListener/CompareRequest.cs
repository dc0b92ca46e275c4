/*
 * Carries a compare request's settings as settable properties: old and new file tokens or document
 * URLs, a token list, a profile, option flags and source details.
 */
namespace Lornetec.HttpListener.HttpListener;

public class CompareRequest
{
    public string OldFileToken { get; set; }

    public string NewFileToken { get; set; }

    public string OldDocumentUrl { get; set; }

    public string NewDocumentUrl { get; set; }

    public string[] FileTokens { get; set; }

    public string Profile { get; set; }

    public object UseOcr { get; set; }

    /// <summary>
    /// Nullable, so an unset flag stays distinct from an explicit false.
    /// </summary>
    public bool? Run { get; set; }

    public bool? HideChanges { get; set; }

    public bool? PreviewText { get; set; }

    public string Source { get; set; }

    public Models.SourceInfo SourceInfo { get; set; }
}
