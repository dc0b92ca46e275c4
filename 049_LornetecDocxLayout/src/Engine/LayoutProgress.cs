using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A snapshot of how far the layout pipeline has gotten, delivered to an <see cref="System.IProgress{T}"/>.
/// Readings within a stage are throttled; a stage change is reported immediately.
/// </summary>
/// <param name="Stage">The pipeline stage this reading describes.</param>
/// <param name="WorkUnits">Checkpoints crossed so far. This counts work, not a position, so it only
/// ever goes up.</param>
/// <param name="PagesLaidOut">Pages that have finished pagination. Never shrinks.</param>
/// <param name="PagesRendered">Pages that have been drawn so far. Never shrinks.</param>
/// <param name="TotalPages">The known page total, or <see langword="null"/> while it is not known yet.</param>
public readonly record struct LayoutProgress(
	LayoutStage Stage,
	long WorkUnits,
	int PagesLaidOut,
	int PagesRendered,
	int? TotalPages);
