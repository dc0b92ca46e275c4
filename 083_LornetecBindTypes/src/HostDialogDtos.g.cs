#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#nullable enable

namespace Lornetec.Bind.Types;

public sealed record HostPickOutputLocationRequest
{
    [global::System.Text.Json.Serialization.JsonPropertyName("folder")]
    public required string Folder { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("fileName")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? FileName { get; init; }
}
