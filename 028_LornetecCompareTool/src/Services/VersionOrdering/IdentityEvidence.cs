namespace Lornetec.CompareTool.Services.VersionOrdering;

// <summary>What identified a file as a version.</summary>
public enum IdentityEvidence
{
	// <summary>No identity evidence at all.</summary>
	None,

	/// <summary>A run of numbered copies, all sharing one base.</summary>
	NumericSeries,

	/// <summary>A name segment immediately before a version marker.</summary>
	NameBeforeVersion,

	/// <summary>A DMS document number.</summary>
	DocumentNumber,

	// <summary>A name with all version tokens removed identifying a family.</summary>
	NameWithoutOrderTokens,

	/// <summary>An exactly identical name (family).</summary>
	IdenticalName,

	// <summary>Same DMS document.</summary>
	DmsDocument
}
