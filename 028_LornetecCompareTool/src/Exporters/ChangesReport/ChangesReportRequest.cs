using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Request part for ChangesReportController. Scope defaults to 'filtered'
    /// and format to 'html'.
    /// </summary>
    public record ChangesReportRequest
    {
        public ComparisonId ComparisonId { get; init; } = ComparisonId.Null;
        /// <summary>
        /// Scope is not read by the builders shown here.
        /// </summary>
        public string Scope { get; init; } = "filtered";
        public string Format { get; init; } = "html";
        /// <summary>
        /// Viewer request key that, when set, overrides the one chosen from <see cref="Scope"/>.
        /// </summary>
        public string ViewerRequestKey { get; init; }
    }
}
