namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>What to do with a path longer than Windows accepts.</summary>
    public enum WindowsPathLengthStrategy
    {
        UseAsIs,
        TruncateToFit,
        ThrowException,
    }
}
