namespace Lornetec.Opc;

/// <summary>Options for opening OPC packages.</summary>
public sealed record OpcOpenOptions {
    /// <summary>Resource limits for opening packages.</summary>
    public OpcReadLimits Limits { get; init; } = OpcReadLimits.Default;
}
