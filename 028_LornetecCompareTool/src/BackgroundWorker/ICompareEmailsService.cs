/*
 * Compares two text files and asynchronously returns the path of a result file.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.BackgroundWorker;

public interface ICompareEmailsService
{
    Task<FilePath> Handle(FilePath leftTxtFilePath, FilePath rightTxtFilePath);
}
