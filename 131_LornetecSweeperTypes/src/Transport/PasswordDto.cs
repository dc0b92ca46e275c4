using Lornetec.Sweeper.Types;
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Allows passing a password in uri form over the network.
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record PasswordDto : IPasswordDto
{
    /// <summary>
    /// Path segments that locate the protected dependency this password opens. It starts empty, not
    /// null.
    /// </summary>
    public List<string> Path { get; set; } = new();
    /// <summary>
    /// The password for that dependency.
    /// </summary>
    public string Password { get; set; } = "";

}
