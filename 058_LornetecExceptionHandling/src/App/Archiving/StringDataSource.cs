namespace App.Archiving
{
    /// <summary>
    /// Provide static ZipEntry source data.
    /// </summary>
    internal sealed class StringDataSource : ICSharpCode.SharpZipLib.Zip.IStaticDataSource
    {
        /// <summary>
        /// Kept as a string and encoded only when GetSource is called.
        /// </summary>
        private readonly string text;

        /// <summary>
        /// Initialise a new instance of <see cref="StringDataSource"/>
        /// </summary>
        /// <param name="text">Text value</param>
        internal StringDataSource(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Get a source stream
        /// </summary>
        /// <returns>Stream instance</returns>
        public System.IO.Stream GetSource()
        {
            // Each call builds a new stream over freshly encoded bytes, so the archive may read
            // the content more than once. Encoding.UTF8.GetBytes writes no byte order mark.
            return new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(this.text));
        }
    }
}
