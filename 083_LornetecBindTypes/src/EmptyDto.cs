namespace Lornetec.Bind.Types;

/// <summary>
/// An empty JSON object for commands and responses with no contract members.
/// </summary>
public sealed record EmptyDto;
