#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#nullable enable

namespace Lornetec.Bind.Types;

public sealed record ImanageAccountDto
{
    [global::System.Text.Json.Serialization.JsonPropertyName("server")]
    public required string Server { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("serverLocked")]
    public required bool ServerLocked { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("signedIn")]
    public required bool SignedIn { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("serverNotHttps")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public bool? ServerNotHttps { get; init; }
}
