/*
 * Whole-run totals for a benchmark; the operation id and elapsed time are serialized, while the
 * preformatted LogLine is excluded.
 */
using System.Runtime.Serialization;

namespace Lornetec.PDF.Common.Logging;


[DataContract]
public class BenchmarkSummary
{
    [DataMember]
    public required string    OperationId { get; init; }
    [DataMember]
    public required TimeSpan  Time        { get; init; }

    [IgnoreDataMember]
    public required string    LogLine     { get; init; }
}
