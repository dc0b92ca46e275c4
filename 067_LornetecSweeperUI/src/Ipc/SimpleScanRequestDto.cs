using System;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
/// Host → UI hook: run a simple native modal scan of a file the shell
/// just handed off and will not process itself.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed record SimpleScanRequestDto
{
    /// <summary>
    /// A path to the file to scan. Empty when <see cref="Content"/>
    /// carries the file inline instead.
    /// </summary>
    public string Path { get; set; } = "";

    /// <summary>
    /// The file content inline, used when no readable path is given.
    /// </summary>
    public string Content { get; set; } = "";
}
