/*
 * Per-step measurement record built by Benchmark: working set and its delta in whole megabytes,
 * CPU percent and step duration.
 */
using System.Runtime.Serialization;

namespace Lornetec.PDF.Common.Logging;

[DataContract]
public class BenchmarkTick
{
    [DataMember]
    public required string OperationId { get; init; }
    [DataMember]
    public required string ActionLabel { get; init; }

    [DataMember]
    public long WorkingSet { get; init; }
    [DataMember]
    public long WorkingSetDelta { get; init; }
    [DataMember]
    public double CpuTimePercent { get; init; }

    //ticks are faster version of jsonizing the Timespan
    [DataMember]
    public long TimeTicks { get; init; }

    /// <summary>
    /// Rebuilt on demand from TimeTicks, the serialized value, so the two always agree and Time
    /// stays out of the contract.
    /// </summary>
    [IgnoreDataMember]
    public TimeSpan Time => new (TimeTicks);


    [IgnoreDataMember] public required string LogLine { get; init; }

}
