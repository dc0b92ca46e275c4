/*
 * Opens a project file through LornetecProjectFileLauncher, converting its FilePath to a string.
 */
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.DotLornetec;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;

public class LornetecProjectFileHandler
{
    private readonly object _lock = new();
    private readonly LornetecProjectFileLauncher _lornetecProjectFileLauncher;

    public LornetecProjectFileHandler(LornetecProjectFileLauncher lornetecProjectFileLauncher)
    {
        _lornetecProjectFileLauncher = lornetecProjectFileLauncher;
    }
    
    public void Handle(LornetecProjectFile projectFile)
    {
        // The lock makes concurrent Handle calls on one instance open project files one at a time.
        lock (_lock)
        {
            _lornetecProjectFileLauncher.OpenProjectFile((string)projectFile.FilePath);
        }
    }
}
