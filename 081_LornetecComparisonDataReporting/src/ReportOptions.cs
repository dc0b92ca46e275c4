using System.Collections.Generic;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// ReportOptions
    /// </summary>
    public sealed class ReportOptions
    {
        /// <summary>
        /// ViewType
        /// </summary>
        public ReportViewType ViewType
        {get;
set;}

        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {get;
set;}

        /// <summary>
        /// OperationStatusMap
        /// </summary>
        public IReadOnlyDictionary<string, string> OperationStatusMap
        {get;
// Defaults to an empty map so lookups work without a null check when no statuses are configured.
set;} = new Dictionary<string, string>();

        /// <summary>
        /// OperationNotesMap
        /// </summary>
        public IReadOnlyDictionary<string, string> OperationNotesMap
        {get;
set;} = new Dictionary<string, string>();

        /// <summary>
        /// OperationStatusTags
        /// </summary>
        public IReadOnlyList<OperationTag> OperationStatusTags
        {get;
set;} = new List<OperationTag>();

        /// <summary>
        /// GroupByStatus
        /// </summary>
        public bool GroupByStatus
        {get;
set;}

        /// <summary>
        /// Which operation ids should be included in the report. If null, include all.
        /// </summary>
        public ISet<string> VisibleOperationIds
        {get;
// Null means no filter; an empty set is a filter that matches nothing.
set;}

        /// <summary>
        /// Whether Unchanged Operations should be excluded from the report.
        /// </summary>
        public bool ExcludeUnchangedOperations
        {get;
set;}

        /// <summary>
        /// Whether to override the type of each move half with a manual-move display label
        /// </summary>
        public bool UseDisplayLabels
        {get;
set;}

        /// <summary>
        /// Whether to populate TokenIds for each row
        /// </summary>
        public bool IncludeTokenIds
        {get;
set;}

        /// <summary>
        /// Whether to emit operationId on row objects. Default: false.
        /// </summary>
        public bool IncludeOperationIds
        {get;
set;}

        /// <summary>Create a shallow copy.</summary>
        public ReportOptions Clone()
        {
            // Shallow copy: the maps, tag list and visible-id set are shared with the source, so
            // mutating a set through the clone also changes the original's.
            return (ReportOptions)MemberwiseClone();
        }
    }
}
