namespace Lornetec.CompareTool.Services.SmartFileOrdering
{
    /// <summary>
    /// Version information extracted from content
    /// </summary>
    internal record VersionInfo
    {
        /// <summary>
        /// Original version string as found in the content
        /// </summary>
        public string OriginalText { get; init; } = string.Empty;

        /// <summary>
        /// Major version number
        /// </summary>
        public int Major { get; init; }

        /// <summary>
        /// Minor version number
        /// </summary>
        public int Minor { get; init; }

        /// <summary>
        /// Patch/sub-version number
        /// </summary>
        public int Patch { get; init; }

        /// <summary>
        /// Version type (draft, final, revision, etc.)
        /// </summary>
        public VersionType Type { get; init; } = VersionType.Unknown;
    }
}
