namespace Lornetec.Docx.Layout.Model;

/// <summary>A run's tracked-revision (redline) state from <c>w:ins</c>/<c>w:del</c>.</summary>
public sealed record RevisionMarker(
	bool Inserted,
	bool Deleted,
	string? Author,
	DateTimeOffset? Date)
{
	/// <summary>
	/// True when this span is a formatting-only redline: it is wrapped by
	/// <c>w:rPr/w:ins</c> (inserted formatting) and/or carries a
	/// <c>w:rPr/w:rPrChange</c> (changed formatting), with no accompanying text
	/// revision.
	/// </summary>
	public bool FormattingChange { get; init; }

	/// <summary>
	/// True when this span came from a <c>w:moveFrom</c> deletion half: its
	/// original occurrence.
	/// </summary>
	public bool MovedFrom { get; init; }

	/// <summary>
	/// True when this span came from a <c>w:moveTo</c> insertion half: its new
	/// location.
	/// </summary>
	public bool MovedTo { get; init; }
}
