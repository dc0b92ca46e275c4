namespace Lornetec.CompareTool.Services.VersionOrdering;

// <summary>
// How much inference the matcher is allowed to act on (the licence the tool currently holds).
// </summary>
public enum MatchLicence
{
	// <summary>Incoming-only - must never move an existing file.</summary>
	IncomingOnly,

	// <summary>Import - moving the existing set is licensed when ambiguity warrants.</summary>
	ImportMayReseat,

	// <summary>Compare - reorder the pair freely.</summary>
	FullReorder
}
