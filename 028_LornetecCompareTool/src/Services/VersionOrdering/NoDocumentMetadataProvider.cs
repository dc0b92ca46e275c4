using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// Null Object implementation of <see cref="IDocumentMetadataProvider"/>: reads nothing.
/// </summary>
public sealed class NoDocumentMetadataProvider : IDocumentMetadataProvider
{
	/// <summary>
	/// Shared stateless instance for use where no metadata should be read.
	/// </summary>
	public static IDocumentMetadataProvider Instance { get; } = new NoDocumentMetadataProvider();

	/// <inheritdoc />
	public DocumentMetadata? TryRead(IInputFile? file) => null;
}
