namespace Lornetec.Sweeper.UI.Shell.Dms.Browser;

/// <summary>
/// Clears the embedded browser's stored site data under the given origins.
/// </summary>
internal interface IBrowserSiteData
{
    /// <summary>
    /// Clears all storage of each of the given origins and deletes the
    /// cookies sent to their hosts.
    /// </summary>
    /// <param name="origins">
    /// The origins to clear.
    /// </param>
    /// <returns>
    /// The number of origins whose clears the renderer confirmed as
    /// successful; 0 means none was confirmed.
    /// </returns>
    Task<int> ClearAsync(IReadOnlyCollection<string> origins);
}
