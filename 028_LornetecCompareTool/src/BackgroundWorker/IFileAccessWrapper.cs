/*
 * Declares one check of whether a given path exists, behind an interface.
 */
namespace Lornetec.CompareTool.BackgroundWorker
{
    public interface IFileAccessWrapper
    {
        bool Exists(string path);
    }
}
