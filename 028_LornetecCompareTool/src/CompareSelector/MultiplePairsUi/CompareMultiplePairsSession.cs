using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi
{
    /// <summary>
    /// Tags a multiple-pairs launch with its session id.
    /// </summary>
    public record CompareMultiplePairsSession(string Value)
    {
        /// <summary>
        /// The id is the fixed "mlplpr-" prefix followed by the six-character identifier, so every
        /// multiple-pairs launch's id carries the same recognizable start.
        /// </summary>
        public static CompareMultiplePairsSession Create() =>
            new("mlplpr-" + GuidExtensions.Identifier(6));
    }
}
