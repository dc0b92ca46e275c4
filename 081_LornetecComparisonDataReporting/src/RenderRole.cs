/*
 * Declares the three internal rendering roles: Matched, Inserted and Deleted.
 */
namespace Lornetec.ComparisonData.Reporting
{
    internal enum RenderRole
    {
        Matched,
        Inserted,
        Deleted,
    }
}
