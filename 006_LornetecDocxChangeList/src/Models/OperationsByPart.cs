/*
 * Holds one item list per document part: a list for the main body, and a dictionary keyed by part
 * id for each of the headers, footers, footnotes and endnotes, all required at initialisation.
 */
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.ChangeList.Models;

internal class OperationsByPart<T>
{
	public required IReadOnlyList<T> MainDocOperations
	{
		get;
		init;
	}

	public required Dictionary<HeaderId, IReadOnlyList<T>> HeaderOperations
	{
		get;
		init;
	}

	public required Dictionary<FooterId, IReadOnlyList<T>> FooterOperations
	{
		get;
		init;
	}

	public required Dictionary<FootnoteId, IReadOnlyList<T>> FootnoteOperations
	{
		get;
		init;
	}

	public required Dictionary<EndnoteId, IReadOnlyList<T>> EndnoteOperations
	{
		get;
		init;
	}
}
