namespace Lornetec.Sweeper.UI.CommandLineOptions;

/// <summary>
///     Application mode determined by command line options.
/// </summary>
public enum AppMode
{
    /// <summary>
    /// Normal must stay first: as the zero value it is the default when AppMode is not set.
    /// </summary>
    Normal,
    AdminProfileEditor
}

/// <summary>
///     Installation scope for URL scheme and context menu registration.
/// </summary>
public enum Scope
{
    /// <summary>
    /// User is the zero value and the parser's fallback scope.
    /// </summary>
    User,
    System
}
