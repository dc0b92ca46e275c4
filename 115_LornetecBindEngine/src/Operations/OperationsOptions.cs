using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Engine.Time;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// Host-supplied behaviour for one process's <see cref="BindOperations"/>. The transport-free
/// engine core for compare and find; the Orleans grains build one of these with the host's
/// clock, identity, settings store and PII wiring injected (<c>Changed</c> carries the
/// published change stream). Mutable state lives in the grain's own dictionaries and runs on
/// the grain's turn; every member here is construct-once, then read-only.
/// </summary>
/// <param name="Clock">The host's clock.</param>
/// <param name="Actor">The caller recorded on settings changes; blank for the sentinel store.</param>
public sealed record OperationsOptions(IClock Clock, string Actor)
{
	/// <summary>
	/// The supplement &quot;document&quot; is the append-only override log rendered
	/// through the same accept path as any PDF, so order and accepted state persist
	/// even when the version has no PDF (the image-only compare case).
	/// </summary>
	public const string SupplementTitle = "Supplementary documents";

	/// <summary>The host's change publication; a sentinel grain builds without one.</summary>
	public System.Action<IMatterSession, MatterChangedDto>? Changed { get; init; }

	/// <summary>The optional PII-redaction linker; null deploys render unchanged.</summary>
	public ICarryAligner? Aligner { get; init; }

	/// <summary>
	/// Host-owned background fire-and-forget (the post-restore alignment run); a no-op
	/// unless the host supplies one.
	/// </summary>
	public System.Action<Task>? Background { get; init; } = _ => { };

	/// <summary>
	/// How a source PDF's editable text and glyph geometry are read. The host injects PDFtron
	/// (its on-demand extract-text and net-box endpoints share one reader); other hosts may
	/// substitute a different implementation.
	/// </summary>
	public IPageTextSource? Text { get; init; }

	/// <summary>
	/// Records the (document, version) a RoomPageContext resolved against (Bind.Operations
	/// carries the Orleans one-call-at-a-time lock); the default implementation only reads
	/// the cache.
	/// </summary>
	public System.Action<IMatterSession, string, int, JsonObject>? VersionInUse { get; init; }

	/// <summary>
	/// Keeps the per-document consumer counter in step when IDs are created on one grain and
	/// consumed on another (explicit caller IDs, find pairs); the default implementation does
	/// it locally.
	/// </summary>
	public System.Action<IMatterSession, string, JsonObject, JsonObject>? UnlockChanged { get; init; }

	/// <summary>The room's comparison settings, edited in place on the grain's turn.</summary>
	public required BindSettingsStore Settings { get; init; }

	/// <summary>
	/// The injected redaction scanner (UK rules). Null means an unconfigured deploy: compare
	/// renders byte-identical to pre-redaction behaviour, and find's intersects filter is
	/// never set, let alone reached.
	/// </summary>
	public IPiiScanner? Pii { get; init; }


	/// <summary>
	/// The People index over UnredactedPairs, sharing one AhoCorasick with the redaction
	/// scanner so a document is scanned once across both. Internal: the name-only baseline is
	/// an engine seam, with no transport counterpart. Null means the deploy has no People
	/// register, and the engine's person filter treats that as owner-only matching.
	/// </summary>
	internal PeopleIndex? People { get; init; }
}
