/*
 * Contract for deciding, from a path and a file source, whether a file should be remembered as
 * persistent.
 */
using Lornetec.Dms;

namespace Lornetec.CompareTool.Recent
{
    public interface IFilePersistenceDetectionService
    {
        bool ShouldRememberFile( string filePath, FileSource source );
        bool IsInTemporaryDirectory( string filePath );
        bool IsValidPersistentPath( string filePath, FileSource source );
    }
}
