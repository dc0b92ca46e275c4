#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Polymorphic base for the watermark variants, discriminated by the <c>kind</c> property.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(WatermarkNoneDto), "none")]
[JsonDerivedType(typeof(WatermarkCustomDto), "custom")]
[JsonDerivedType(typeof(WatermarkDraftDto), "draft")]
[JsonDerivedType(typeof(WatermarkConfidentialDto), "confidential")]
public abstract record WatermarkDto
{
}
