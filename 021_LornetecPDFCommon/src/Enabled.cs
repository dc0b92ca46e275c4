namespace Lornetec.PDF.Common
{
    /// <summary>
    /// Server-side three-way switch of a comparison option (see ComparisonAlgoParamsResolver):
    /// Default forces the option off, Enabled forces it on, Inactive leaves the request's flag.
    /// </summary>
    public enum Enabled
    {
        Default,
        Enabled,
        Inactive
    }

    public static class EnabledParser
    {
        /// <summary>
        /// Parses the exact member name ("Default", "Enabled", "Inactive"); any other text throws
        /// ArgumentException.
        /// </summary>
        public static Enabled Parse(string value) => (Enabled) System.Enum.Parse(typeof(Enabled), value);
    }
}
