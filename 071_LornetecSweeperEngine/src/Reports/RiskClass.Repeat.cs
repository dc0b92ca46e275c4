/*
 * Orders risk levels from None up to Extreme by implicit value.
 */
namespace Lornetec.Sweeper.Engine.Reports;

public enum RiskClass
{
    None,
    Low,
    Medium,
    High,
    Extreme,
}
