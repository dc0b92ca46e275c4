using Lornetec.Docx.RedlineSideBySide;
using Lornetec.Xml;
using System.Buffers;

using System.Runtime.CompilerServices;



#nullable enable



namespace Lornetec.Docx.RedlineSideBySide;



/// <summary>One slice of a paragraph with the span's diff kind over it.</summary>

/// <param name="ParaId">The revision paragraph the slice came from — a body paragraph's <c>w14:paraId</c>.</param>

/// <param name="Start">Inclusive character offset into the paragraph's concrete text.</param>

/// <param name="End">Exclusive character offset into the paragraph's concrete text.</param>

/// <param name="Kind">The span's kind; a run split by a match yields <c>Match</c> slices too.</param>

/// <param name="Text">The slice's characters — <c>paraText[Start..End]</c>, objects as U+FFFC.</param>

/// <param name="Group">

/// Which hunk the span belongs to, so a renderer can group adjacent spans of one insert or one

/// delete into one <c>w:ins</c> or <c>w:del</c> container.

/// </param>

/// <param name="IsNumber">

/// Whether the slice carries the rendered autonumber label of its paragraph.

/// </param>

internal sealed record ProjectedSpan(

	string ParaId,

	int Start,

	int End,

	SpanKind Kind,

	string Text,

	int Group,

	bool IsNumber = false)

{

	/// <summary>Where the span came from, set after construction; null when unset.</summary>

	public string? Origin { get; init; }



	/// <summary>

	/// The revision paragraph id a number-only hunk's spans carry, in place of a body paragraph's

	/// <c>w14:paraId</c>: the given id prefixed with '#'.

	/// </summary>

	public static string NumberOrigin(string revisionParaId) => "#" + revisionParaId;



	/// <summary>

	/// Whether the slice is non-empty and nothing but white space.

	/// </summary>

	public bool IsWhitespace => Text is { Length: > 0 } && Text.All(char.IsWhiteSpace);



	/// <summary>

	/// Whether the slice is non-empty and every character is a U+FFFC object replacement — the revisions tool's 'comp'.

	/// </summary>

	public bool IsObjectsOnly => Text is { Length: > 0 } && Text.All(c => c == ParagraphAtoms.ObjectChar);

}
