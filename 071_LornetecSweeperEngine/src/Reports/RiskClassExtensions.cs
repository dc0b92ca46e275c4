namespace Lornetec.Sweeper.Engine.Reports;

/// <summary>
/// Extensions methods for <see cref="RiskClass"/>.
/// </summary>
public static class RiskClassExtensions
{
    /// <summary>
    /// Determines the risk class of a given metadata entry.
    /// </summary>
    /// <remarks>
    /// <para>
    /// High risk entries reveal authored content, collaboration secrets or redaction failures:
    /// improper redactions, comments, tracked changes and form fields.
    /// </para>
    /// <para>
    /// All other entries are of medium risk.
    /// </para>
    /// </remarks>
    /// <param name="entry">The metadata entry in question.</param>
    /// <returns>Risk class the entry.</returns>
    public static RiskClass GetRiskClass(this MetadataEntry entry) => entry switch
    {
        MetadataEntry.ImproperRedaction => RiskClass.High,
        MetadataEntry.Comments => RiskClass.High,
        MetadataEntry.TrackedChanges => RiskClass.High,
        MetadataEntry.FormField => RiskClass.High,
        _ => RiskClass.Medium,
    };
}
