namespace Lornetec.Dms.Local;

/// <summary>
/// Provides access to the last location a user saved a file in a save file dialog.
/// </summary>
public interface IPreviousWindowsLocationProvider
{
    /// <summary>
    /// Gets or sets the last location a user saved a file.
    /// </summary>
    public string PreviousLocation { get; set; }
}
