#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// "DRAFT" watermark variant.
/// </summary>
public sealed record class WatermarkDraftDto : WatermarkDto
{
}
