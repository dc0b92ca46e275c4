using Lornetec.CompareTool.BackgroundWorker.FileProcessing;

namespace Lornetec.CompareTool.BackgroundWorker
{
    public interface IVersionedInputHandler
    {
        VersionedInputResult GetInputFiles(string resourceIdentifier, CompareVersionsMode mode);
    }

    public enum CompareVersionsMode
    {
        /// <summary>
        /// The zero value, so an unset mode compares the requested version with the latest one.
        /// </summary>
        None = 0,
        All,
        /// <summary>
        /// The requested version and the latest one, as <see cref="None"/>.
        /// </summary>
        Pair = None,
        /// <summary>
        /// The requested version and the latest one, as <see cref="None"/>.
        /// </summary>
        Latest = None
    }
}
