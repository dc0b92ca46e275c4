using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Email destination: the completed pack is emailed to the recipient.
/// </summary>
public sealed record PackOptionsDestinationEmailDto : PackOptionsDestinationDto;
