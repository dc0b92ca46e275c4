using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.VersionOrdering;

// <summary>
// Reads a file's structural metadata for the candidate program.
// </summary>
public interface IDocumentMetadataProvider
{
	/// <summary>
	/// The file is nullable; the method name implies a read that may not fully succeed.
	/// </summary>
	DocumentMetadata TryRead( IInputFile? file );
}
