/*
 * Exposes the app name as a const, which compilers copy into each referencing assembly.
 */
namespace Lornetec.FileManager
{
    public static class FileManagerApp
    {
        public const string Name = "FileManager";
    }
}
