#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Answer to a window-close request from the viewer.
/// </summary>
public sealed record class WindowCloseCommand
{
    /// <summary>
    /// <c>true</c> tells the viewer to close its window; <c>false</c> keeps
    /// the window open.
    /// </summary>
    [JsonPropertyName("proceed")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required bool Proceed { get; init; }
}
