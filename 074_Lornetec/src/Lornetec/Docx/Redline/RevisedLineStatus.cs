/*
 * Three outcomes for a revised line: success, not applicable, or failure.
 */
namespace Lornetec.Docx.Redline
{
    public enum RevisedLineStatus
    {
        Success,
        NotApplicable,
        Failed,
    }
}
