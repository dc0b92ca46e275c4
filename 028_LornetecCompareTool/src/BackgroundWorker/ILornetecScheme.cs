namespace Lornetec.CompareTool.BackgroundWorker
{
    public interface ILornetecScheme
    {
        /// <summary>
        /// Identifies where a compare request came from.
        /// </summary>
        string Source { get; }

        /// <summary>
        /// The paths and links the request names, checked before any of them is opened.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> LinkPaths { get; }
    }
}
