/*
 * Builds a per-session pipe name from the base name, the OS user name and the current process's
 * session id, e.g. "app_bob_S1" for session 1.
 */
using System.Diagnostics;

namespace Lornetec.Ipc.NamedPipe;

public class SessionPipeNameProvider : IPipeNameProvider
{
    private readonly INamedPipeConfig _config;

    public SessionPipeNameProvider(INamedPipeConfig config)
    {
        _config = config;
    }

    public string? Username => Environment.UserName;

    public string GetPipeName()
    {
        using var process = Process.GetCurrentProcess();
        return $"{_config.BasePipeName}_{Environment.UserName}_S{process.SessionId}";
    }
}
