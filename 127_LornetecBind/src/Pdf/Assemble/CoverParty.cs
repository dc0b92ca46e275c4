namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// A case party and their role, for the cover sheet. Generic by name and role —
/// this vendors no domain-specific party taxonomy.
/// </summary>
public sealed record CoverParty(string Name, string Role);
