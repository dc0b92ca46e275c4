namespace Lornetec.Monitoring {
    /// <summary>
    /// ApiVersion provider that reports fixed version string.
    /// </summary>
    public static class TrivialVersionProvider
    {
        /// <summary>
        /// Fixed at build time; it changes only when this line is edited.
        /// </summary>
        public static string Version { get; } = "2025.01.3";
    }
}
