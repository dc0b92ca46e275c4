/*
 * Adds a newly seen source document to the library with a single version numbered 1, already
 * adopted, and OCR marked as not needed. A missing hash is replaced by one derived from the
 * document id.
 */
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class SourceChangeNewDocument : OperationKind<OperationPayloadsSourceChangeNewDocument>
{
	/// <summary>
	/// 'sourceChange.newDocument'
	/// </summary>
	public const string KindName = "sourceChange.newDocument";

	/// <summary>
	/// Uses the first id the op made, else builds one from the op id: op 7 with no made ids gives
	/// doc-7.
	/// </summary>
	public static string DocumentIdOf(Op op) => op.Made?[0] ?? $"doc-{op.Id}";

	public override void Project(Projection p, OperationPayloadsSourceChangeNewDocument payload)
	{
		var documentId = p.IdsFor(() => [DocumentIdOf(p.Op)])[0];

		var version = new JsonObject
		{
			["version"] = 1,
			["sha256"] = payload.Sha256 ?? PlaceholderSha256(documentId)
		};

		if (AdoptVersion.Truthy(payload.Params?.GetValueOrDefault("needsPassword")))
		{
			version["encrypted"] = true;
		}

		MatterJson.Put(version, "format", payload.Format);
		MatterJson.Put(version, "pageCount", payload.PageCount);

		// Without a page count, the document gets 1 page when no hash came and 0 when one did.
		var doc = new JsonObject
		{
			["id"] = documentId,
			["sourceId"] = payload.SourceId,
			["title"] = payload.Title,
			["source"] = MatterJson.Node(payload.Ref),
			["versions"] = new JsonArray(version),
			["adoptedVersion"] = 1,
			["pageCount"] = payload.PageCount ?? (payload.Sha256 is null ? 1 : 0),
			["ocr"] = "notNeeded"
		};

		MatterJson.Items(p.Matter, "library").Add(doc);
	}

	/// <summary>
	/// Stand-in hash for a document that arrived without one: 64 hex digits,
	/// eight rounds of FNV-1a over the document id and the round number.
	/// </summary>
	private static string PlaceholderSha256(string documentId)
	{
		// The hash carries over between rounds, and each round appends eight hex digits, so eight
		// rounds give 64, always the same for a given id.
		uint hash = 2166136261u;
		var sb = new StringBuilder(64);
		for (var round = 0; round < 8; round++)
		{
			foreach (var ch in $"{documentId}:{round}")
			{
				hash = (hash ^ ch) * 16777619u;
			}

			sb.Append(hash.ToString("x8", CultureInfo.InvariantCulture));
		}

		return sb.ToString();
	}
}
