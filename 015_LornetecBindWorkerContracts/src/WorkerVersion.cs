using System.Reflection;

namespace Lornetec.Bind.Worker.Contracts;

/// <summary>
/// A worker's own provenance, for its log.
/// </summary>
public static class WorkerVersion
{
    /// <summary>
    /// The assembly's informational version, else its assembly version,
    /// else "0".
    /// </summary>
    public static string Of(Assembly assembly) =>
        assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? assembly.GetName().Version?.ToString() ?? "0";
}
