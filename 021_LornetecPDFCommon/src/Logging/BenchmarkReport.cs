/*
 * Serializable result of one Benchmark run: the per-step ticks plus the whole-run summary, both
 * required when it is created.
 */
using System.Runtime.Serialization;

namespace Lornetec.PDF.Common.Logging;

[DataContract]
public class BenchmarkReport
{
    [DataMember]
    public required BenchmarkSummary Summary { get; set; }
    [DataMember]
    public required IReadOnlyList<BenchmarkTick> Steps { get; set; }
}
