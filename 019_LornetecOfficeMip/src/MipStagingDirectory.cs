using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;
namespace Lornetec.Office.Mip;

/// <summary>
/// Factories for staging directories that the MIP work is allowed to write into. In practice this is
/// <see cref="MipOfficeEngine"/>, which passes its own staging folder to the AIP configuration.
///
/// Each directory is a fresh writable temporary directory. It is recorded for deletion as soon as it is
/// created.
/// </summary>
public static class MipStagingDirectory
{
    /// <summary>
    /// A factory that will create MIP staging directories as required, and ensure they are reliably cleaned
    /// up afterwards.
    /// </summary>
    /// <param name="usedTempFiles">
    /// Records previously-used temporary files and directories so that they can be reliably cleaned up even
    /// if the server is interrupted and restarted part-way through a request.
    /// </param>
    /// <returns>A function that will be used wherever we need such staging space.</returns>
    public static Func<Directory> ReclaimedBy(UsedTempFilesSink usedTempFiles) => () => {

        // Passing null to GetNewTempDirectory leaves the directory name to the factory;
        // EnsureWritable runs before the path is handed out.
        Directory directory = TempFileFactory.Default.GetNewTempDirectory(null).EnsureWritable();

        // Record the directory so it is cleaned up later, even after a restart.
        usedTempFiles.MarkDirectoryForDeletion(directory.ToString());

        // The caller gets the directory already recorded for deletion, so it does not need to
        // record it again.
        return directory;
    };
}
