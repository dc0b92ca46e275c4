namespace Lornetec.HttpListener.Models
{
	/// <summary>
	/// Metadata about a document version
	/// </summary>
	public class DocumentVersion
	{
		/// <summary>Version identifier</summary>
		public string Version { get; set; }
		/// <summary>Display name for this version</summary>
		public string Name { get; set; }
		/// <summary>Full path to the document file or folder for multi-file</summary>
		public string Path { get; set; }
		/// <summary>Whether this is the latest/released version</summary>
		public bool IsLatest { get; set; }
		/// <summary>File size in bytes (null if unknown or not a file)</summary>
		public long? Size { get; set; }
		/// <summary>Last modification time (null if unknown)</summary>
		public System.DateTime? LastModified { get; set; }
		/// <summary>File extension (null for folders)</summary>
		public string FileExtension { get; set; }
		/// <summary>Additional plugin-specific metadata</summary>
		public System.Collections.Generic.Dictionary<string, object> Metadata { get; set; }

		/// <summary>
		/// Strings start empty rather than null so serialized versions always carry these fields.
		/// Size, LastModified, FileExtension and Metadata stay null until set.
		/// </summary>
		public DocumentVersion()
		{
			Version = string.Empty;
			Name = string.Empty;
			Path = string.Empty;
		}
	}
	/// <summary>
	/// Request to retrieve available versions of a document
	/// </summary>
	public class GetDocumentVersionsRequest
	{
		/// <summary>Full path to the document/item</summary>
		public string DocumentPath { get; set; }
		/// <summary>
		/// Whether to include draft/working versions
		/// Note: This is a hint - plugins may ignore if not applicable (e.g., file system without concept of drafts)
		/// When true, includes all versions (releases + drafts)
		/// When false, prefers releases/saved versions over drafts
		/// </summary>
		public bool IncludeDrafts { get; set; }
		/// <summary>
		/// Maximum number of versions to return (null for all)
		/// Note: This is a hint for limiting results. Plugins should attempt to respect this
		/// to maintain server performance, but may return slightly more/fewer if necessary.
		/// Set to null to use implementation default.
		/// </summary>
		public int? MaxVersions { get; set; }
		/// <summary>
		/// Whether to sort by version number/date (newest first)
		/// When true, newest versions appear first (descending order)
		/// When false, oldest versions appear first (ascending order)
		/// </summary>
		public bool SortDescending { get; set; }

		/// <summary>
		/// Defaults ask for all versions including drafts, newest first. MaxVersions stays null, so
		/// the plugin's own limit applies.
		/// </summary>
		public GetDocumentVersionsRequest()
		{
			DocumentPath = string.Empty;
			IncludeDrafts = true;
			SortDescending = true;
		}
	}
	/// <summary>
	/// Response containing available versions of a document
	/// </summary>
	public class DocumentVersionsResponse
	{
		/// <summary>
		/// Available versions (ordered by recency, newest first by default)
		/// Versions include full document metadata needed to retrieve and download the document
		/// </summary>
		public DocumentVersion[] Versions { get; set; }
		/// <summary>Document path that was queried</summary>
		public string DocumentPath { get; set; }
		/// <summary>Total number of versions available (may be more than returned)</summary>
		public int TotalVersions { get; set; }
		/// <summary>Whether there are more versions available beyond what was returned</summary>
		public bool HasMoreVersions { get; set; }
		/// <summary>
		/// Source plugin/repository type that handled this request
		/// </summary>
		public string DetectedSource { get; set; }

		/// <summary>
		/// Versions starts as an empty array, so a response with no matches serializes "[]" instead
		/// of null. DetectedSource stays null until set.
		/// </summary>
		public DocumentVersionsResponse()
		{
			Versions = System.Array.Empty<DocumentVersion>();
			DocumentPath = string.Empty;
		}
	}
	/// <summary>
	/// Request to compare two external selections in the desktop compare UI.
	/// </summary>
	public record ExternalSelectRequest
	{
		/// <summary>Source file selection (used as older file when newer is also provided)</summary>
		public string Source { get; init; }
		/// <summary>Older document selection (optional if Source is provided)</summary>
		public string Older { get; init; }
		/// <summary>Newer document selection (optional for auto-detect from DMS)</summary>
		public string Newer { get; init; }
		/// <summary>Bring the app window to the front if running</summary>
		public bool BringToFront { get; init; }
		/// <summary>Whether to automatically run comparison after loading</summary>
		public bool? AutoRun { get; init; }

		/// <summary>
		/// BringToFront defaults to true, so callers that omit it still raise the window. AutoRun
		/// stays null, so "not given" can be told apart from false.
		/// </summary>
		public ExternalSelectRequest() { BringToFront = true; }
	}
	/// <summary>
	/// Response containing the resolved file paths and comparison result
	/// </summary>
	public record ExternalSelectResponse
	{
		/// <summary>Whether the compare was launched</summary>
		public bool Success { get; init; }
		/// <summary>Optional message</summary>
		public string Message { get; init; }
		/// <summary>Loaded file paths if the caller wants confirmation</summary>
		public LoadedFiles Loaded { get; init; }

		/// <summary>
		/// Every member keeps its default: Success is false and Loaded is null until set.
		/// </summary>
		public ExternalSelectResponse()
		{
		}
	}
	/// <summary>
	/// File paths that were loaded into the desktop compare UI
	/// </summary>
	public record LoadedFiles
	{
		/// <summary>Older file path</summary>
		public string OlderFile { get; init; }
		/// <summary>Newer file path</summary>
		public string NewerFile { get; init; }
	}
}
