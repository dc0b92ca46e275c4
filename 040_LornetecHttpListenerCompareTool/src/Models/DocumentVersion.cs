namespace Lornetec.HttpListener.CompareTool.Models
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
}
