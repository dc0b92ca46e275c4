namespace Lornetec.CompareTool.BackgroundWorker
{
    public interface ILornetecScheme
    {
        /// <summary>
        /// Identifies where a compare request came from.
        /// </summary>
        string Source { get; }
    }
}
