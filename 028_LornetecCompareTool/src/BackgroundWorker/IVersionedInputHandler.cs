using Lornetec.Dms.InputFile;
using System.Collections.Generic;

namespace Lornetec.CompareTool.BackgroundWorker
{
    public interface IVersionedInputHandler
    {
        IList<IInputFile> GetInputFiles(string resourceIdentifier, CompareVersionsMode mode);
    }

    public enum CompareVersionsMode
    {
        /// <summary>
        /// Latest is the zero value, so an unset mode compares only the latest version.
        /// </summary>
        Latest = 0,
        All
    }
}
