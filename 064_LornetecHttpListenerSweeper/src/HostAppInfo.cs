/*
 * Holds the host's version string and optional channel. When no version is given, it uses the
 * entry assembly's version, falls back to this type's assembly, and then to "unknown".
 */
using System.Reflection;

namespace Lornetec.HttpListener.Sweeper;

public sealed class HostAppInfo
{
    public HostAppInfo(
        string? version = null,
        string? channel = null)
    {
        Version = version ?? CurrentAssemblyVersionString();
        Channel = channel;
    }

    public string Version { get; }
    public string? Channel { get; }

    private static string CurrentAssemblyVersionString()
        => (Assembly.GetEntryAssembly() ?? typeof(HostAppInfo).Assembly)
               .GetName()
               .Version?
               .ToString()
           ?? "unknown";
}
