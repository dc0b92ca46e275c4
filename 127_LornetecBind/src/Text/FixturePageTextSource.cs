/*
 * Serves document text from an in-memory map built once from a JSON fixture. Parse turns each
 * top-level key's pages, links, bookmarks and language into a DocumentText. The lookup methods
 * then answer by document id alone and ignore the sha256 argument.
 */
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Text;

/// <summary>A JSON-backed <see cref="IPageTextSource"/> for tests and offline runs.</summary>
public sealed class FixturePageTextSource(IReadOnlyDictionary<string, DocumentText> documents) : IPageTextSource
{
	/// <summary>Parses a fixture file mapping document keys to their text.</summary>
	public static FixturePageTextSource Parse(string json)
	{
		// Keys compare ordinally, so "Doc" and "doc" are separate documents.
		var docs = new Dictionary<string, DocumentText>(StringComparer.Ordinal);
		// The fixture must be a JSON object, and each entry needs a "pages" array or parsing
		// throws.
		foreach(var (key, node) in JsonNode.Parse(json)!.AsObject())
		{
			var doc = new DocumentText("",
				"",
				[.. node!["pages"]!.AsArray().Select(ParsePage)],
				[]);
			// A missing "links" or "bookmarks" array gives an empty list instead of an error.
			doc = doc with { Links = [.. node["links"]?.AsArray()
				.Select(l => new DocumentLink((int)l!["page"]!,(int)l["target"]!)) ??
				Enumerable.Empty<DocumentLink>()] };
			doc = doc with { Bookmarks = [.. node["bookmarks"]?.AsArray()
				.Select(b => new DocumentBookmark((string)b!["title"]!,(int)b["page"]!)) ??
				Enumerable.Empty<DocumentBookmark>()] };
			// An absent "language" leaves Language null.
			doc = doc with { Language = (string?)node?["language"] };
			docs[key] = doc;
		}
		return new FixturePageTextSource(docs);

		static PageText ParsePage(JsonNode? p)
		{
			// Each page needs numeric "page" and string "text"; the letterhead and OCR confidence
			// may be missing.
			var page = FixturePageText.Of((int)p!["page"]!,
				(string)p["text"]!,
				(string?)p["letterhead"],
				(float?)((double?)p["ocrConfidence"]));
			// "ocrFailed": true forces TextOrigin.None, and any class string other than photo or
			// handwriting becomes null.
			return page with
			{
				Origin = (bool?)p["ocrFailed"] == true ? TextOrigin.None : page.Origin,
				Class = (string?)p["class"] switch
				{
					"photo" => PageClass.Photo,
					"handwriting" => PageClass.Handwriting,
					_ => null
				}
			};
		}
	}

	public DocumentText? Document(string documentId) => documents.GetValueOrDefault(documentId);

	public DocumentText? Ready(DocumentVersionRef doc,string sha256) => Document(doc.DocumentId);

	public ValueTask<TextAvailability> Availability(DocumentVersionRef doc,string sha256,CancellationToken ct) =>
		ValueTask.FromResult<TextAvailability>(documents.ContainsKey(doc.DocumentId)
			? new TextAvailability.Ready()
			: new TextAvailability.Failed("ocrFailed"));

	public ValueTask<string?> Language(DocumentVersionRef doc,string sha256,CancellationToken ct) =>
		ValueTask.FromResult(documents.GetValueOrDefault(doc.DocumentId)?.Language);

	public async IAsyncEnumerable<PageText> Pages(DocumentVersionRef doc,string sha256,
		[EnumeratorCancellation] CancellationToken ct)
	{
		await Task.CompletedTask.ConfigureAwait(false);
		// An unknown id yields no pages rather than throwing.
		foreach(var page in documents.GetValueOrDefault(doc.DocumentId)?.Pages ?? Array.Empty<PageText>())
		{
			yield return page;
		}
	}
}
