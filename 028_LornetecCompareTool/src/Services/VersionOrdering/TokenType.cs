namespace Lornetec.CompareTool.Services.VersionOrdering;

// <summary>
// Component type of a version token.
// </summary>
public enum TokenType
{
	/// <summary>
	/// Categories a filename token can be classed as when inferring version order.
	/// </summary>
	Word,
	Mixed,
	Id,
	Hash,
	Version,
	VersionFinal,
	Revision,
	Date,
	SemVer,
	Year,
	Number,
	OrderWord,
	CopySuffix,
	DmsNumber,
	DmsTagVersion
}
