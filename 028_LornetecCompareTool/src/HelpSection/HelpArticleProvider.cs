namespace Lornetec.CompareTool.HelpSection;


/// <summary>
/// Lazily loads help links from the embedded resource on first access.
/// </summary>
public static class HelpArticleProvider
{
    /// <summary>
    /// Singleton dictionary for help articles.
    /// </summary>
    private static Dictionary<HelpArticleKey, string> _singletonHelpArticleDictionary;

    /// <summary>
    /// Help articles lazy dictionary.
    /// </summary>
    public static Dictionary<HelpArticleKey, string> Current =>
        _singletonHelpArticleDictionary ??= LoadHelpArticlesDictionary();

    private static Dictionary<HelpArticleKey, string> LoadHelpArticlesDictionary()
    {
        HelpArticleRepository repository = new();
        return repository.LoadHelpArticlesFromResource(Resources.DesktopHelpPages);
    }
}
