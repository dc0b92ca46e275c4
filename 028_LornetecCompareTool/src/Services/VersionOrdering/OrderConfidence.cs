namespace Lornetec.CompareTool.Services.VersionOrdering;

// <summary>
// How sure the evidence is about which file is the older. Higher is stronger so callers may compare.
// </summary>
public enum OrderConfidence
{
	// <summary>The signals could be wrong.</summary>
	Declined = 0,

	// <summary>Looks right, not fully sure.</summary>
	Weak = 1,

	// <summary>High confidence.</summary>
	Strong = 2
}
