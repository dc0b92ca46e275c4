namespace Lornetec.Utilities.NetStandard
{
    /// <summary>
    /// Identifies one comparison (or export/conversion run); Value is what logs, telemetry
    /// ("Identifier") and file names carry.
    /// </summary>
    public record ComparisonId(string Value)
    {
        /// <summary>Stands for "no particular comparison", e.g. as the context of a standalone request.</summary>
        public static readonly ComparisonId Null = new ComparisonId("null");

        public static ComparisonId Create()
        {
            return new ComparisonId(GuidExtensions.Identifier());
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
