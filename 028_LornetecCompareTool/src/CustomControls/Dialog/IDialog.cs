namespace Lornetec.CompareTool.CustomControls.Dialog;

/// <summary>
/// Reusable dialog contract shared across platforms.
/// </summary>
public interface IDialog
{
    /// <summary>
    /// Files is an optional name and contents pair; when given, it is attached alongside the log
    /// export.
    /// </summary>
    public void Open(string title, string subtitle, string content, string cancelBtnText, bool exportLogsBtnVisibility, string supportUrlText, 
        string supportArticleRecommendationText, string helpArtUrl, (string original, string modified)? files = null);

    /// <summary>
    /// True when the user picks the yes button, whose label is yesButtonContent; cancelling returns
    /// false.
    /// </summary>
    bool AskYesNo(string title, string subtitle, string content, string supportArticleRecommendationText,
        string supportUrlText, string cancelBtnText, bool exportLogsBtnVisibility, string yesButtonContent,
        string helpArtUrl);

    /// <summary>
    /// Shows the common comparison error dialog used throughout the UI layer.
    /// </summary>
    /// <param name="files">Optional (name, contents) pair to attach as a log file.</param>
    void ShowComparisonDialogError((string original, string modified)? files = null);

    /// <summary>
    /// Short form showing only a message, without the support and help links.
    /// </summary>
    void Error(string message);
}
