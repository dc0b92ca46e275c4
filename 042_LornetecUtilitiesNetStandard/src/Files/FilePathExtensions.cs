namespace Lornetec.Utilities.NetStandard.Files
{
    public static partial class FilePathExtensions
    {
        /// <summary>
        /// The text as a <see cref="Directory"/>, to combine with <c>/</c>; the same as
        /// <see cref="PathStringExtensions.Dir"/>, called without an extension receiver.
        /// </summary>
        public static Directory Dir(string path)
        {
            return new Directory(path);
        }
    }
}
