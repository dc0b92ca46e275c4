namespace Lornetec.Utilities.NetStandard.Files
{
    public static class PathStringExtensions
    {
        /// <summary>The text as a <see cref="Directory"/>, e.g. a folder name to combine with <c>/</c>.</summary>
        public static Directory Dir(this string path)
        {
            return new Directory(path);
        }
    }
}
