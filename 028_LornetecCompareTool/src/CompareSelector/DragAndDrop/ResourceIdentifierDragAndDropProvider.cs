using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Turns dropped text that names a document (a path, a DMS link or URL) into that document, through
/// the registered resource identifier resolvers. Text that no resolver understands is left to the
/// providers after this one (plain text becomes a text input).
/// </summary>
public class ResourceIdentifierDragAndDropProvider : IDragAndDropProvider
{
	private readonly IEnumerable<IInputResourceIdentifierResolver> _resolvers;
	private readonly IInputResourceIdentifierResolverService _resolverService;

	public ResourceIdentifierDragAndDropProvider(
		IEnumerable<IInputResourceIdentifierResolver> resolvers,
		IInputResourceIdentifierResolverService resolverService)
	{
		_resolvers = resolvers;
		_resolverService = resolverService;
	}

	public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles)
	{
		inputFiles = null;

		if (dataObject.GetData(DataFormats.UnicodeText) is not string text)
			return false;

		return TryResolve(text, _resolvers, _resolverService, out inputFiles);
	}

	/// <summary>
	/// Resolves a single identifier (one line, trimmed). The service decides between the resolvers
	/// and reports a resolver that fails, or one whose source is not enabled, with its own message.
	/// </summary>
	internal static bool TryResolve(
		string text,
		IEnumerable<IInputResourceIdentifierResolver> resolvers,
		IInputResourceIdentifierResolverService resolverService,
		out IList<IInputFile>? inputFiles)
	{
		inputFiles = null;

		string identifier = text.Trim();
		if (identifier.Length == 0 || identifier.Contains('\n'))
			return false;

		if (!resolvers.Any(resolver => resolver.CanHandle(identifier)))
			return false;

		inputFiles = [resolverService.Resolve(identifier)];
		return true;
	}
}
