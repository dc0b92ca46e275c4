/*
 * Carries the settings for an AI redline report: view type, title, scope flag and visible
 * operation ids.
 */
using System.Collections.Generic;

namespace Lornetec.ComparisonData.Reporting
{
    public sealed class AiRedlineOptions
    {
        public ReportViewType ViewType { get; set; }
        public string Title { get; set; }
        public bool IncludeAll { get; set; }
        public ISet<string> VisibleOperationIds { get; set; }
    }
}
