namespace Lornetec.Bind.Worker.Contracts;

/// <summary>The handshake — the worker's first frame, reporting its
/// protocol, version, pid, library versions and capabilities.</summary>
public sealed record Hello(
    int Protocol,
    string WorkerVersion,
    int Pid,
    IReadOnlyDictionary<string, string> LibraryVersions,
    string[] Capabilities);
