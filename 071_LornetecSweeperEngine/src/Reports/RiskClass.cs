/*
 * Risk levels from None up to Extreme, whose numeric values rise with severity.
 */
namespace Lornetec.Sweeper.Engine.Reports
{
    public enum RiskClass
    {
        None,
        Low,
        Medium,
        High,
        Extreme
    }
}
