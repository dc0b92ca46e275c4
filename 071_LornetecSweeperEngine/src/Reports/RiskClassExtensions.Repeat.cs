/*
 * Classifies a metadata entry's risk: improper redactions, comments, tracked changes and form
 * fields are High, and every other entry type is Medium.
 */
namespace Lornetec.Sweeper.Engine.Reports;

public static class RiskClassExtensions
{
    public static RiskClass GetRiskClass(this MetadataEntry entry)
    {
        return entry switch
        {
            MetadataEntry.ImproperRedaction => RiskClass.High,
            MetadataEntry.Comments => RiskClass.High,
            MetadataEntry.TrackedChanges => RiskClass.High,
            MetadataEntry.FormField => RiskClass.High,

            _ => RiskClass.Medium
        };
    }
}
