using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Opened for viewing rather than written to a folder.
/// </summary>
public sealed record ExportDestinationOpenDto : ExportDestinationDto;
