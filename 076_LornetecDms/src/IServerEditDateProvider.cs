using Lornetec.Dms.InputFile;

namespace Lornetec.Dms;

/// <summary>
/// Implementors provide DMS server modified date for inputs, primarily for stale licensing.
/// </summary>
public interface IServerEditDateProvider
{
    /// <summary>
    /// Call this first. TryGetServerEditUtc is meant only for files this provider accepts.
    /// </summary>
    bool CanHandle(IInputFile file);

    /// <summary>
    /// Try and resolve the server modified date, preferably as UTC.
    /// </summary>
    /// <param name="file">Input file to resolve date for.</param>
    /// <param name="utc">Resolved modified date.</param>
    /// <returns>True if resolved, false otherwise.</returns>
    bool TryGetServerEditUtc(IInputFile file, out System.DateTime utc);
}
