namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// Dates and revision recovered from document containers.
/// </summary>
public sealed record DocumentMetadata(DateTime? Created, DateTime? Modified, int? Revision)
{
	/// <summary>
	/// True when no field was recovered; the provider returns null instead of an empty record.
	/// </summary>
	public bool IsEmpty => Created == null && Modified == null && Revision == null;
}
