using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Turns a link dragged from a web browser into the document it points at, through the registered
/// resource identifier resolvers (SharePoint, OneDrive, DMS web links ...).
/// </summary>
public class BrowserDragAndDropProvider : IDragAndDropProvider
{
	private const string UrlUnicodeFormat = "UniformResourceLocatorW";
	private const string UrlFormat = "UniformResourceLocator";
	private const string MozUrlFormat = "text/x-moz-url";

	private readonly IEnumerable<IInputResourceIdentifierResolver> _resolvers;
	private readonly IInputResourceIdentifierResolverService _resolverService;

	public BrowserDragAndDropProvider(
		IEnumerable<IInputResourceIdentifierResolver> resolvers,
		IInputResourceIdentifierResolverService resolverService)
	{
		_resolvers = resolvers;
		_resolverService = resolverService;
	}

	public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles)
	{
		inputFiles = null;

		string? url = ReadUrl(dataObject);
		if (url == null)
			return false;

		return ResourceIdentifierDragAndDropProvider.TryResolve(url, _resolvers, _resolverService, out inputFiles);
	}

	/// <summary>
	/// The dragged link: Chromium and Edge offer it as UniformResourceLocator(W), Firefox as
	/// text/x-moz-url (the URL, then the title on the next line). Null when none is offered.
	/// </summary>
	private static string? ReadUrl(IDataObject dataObject)
	{
		if (dataObject.GetDataPresent(UrlUnicodeFormat) && dataObject.GetData(UrlUnicodeFormat) is MemoryStream unicode)
			return Decode(unicode, Encoding.Unicode);

		if (dataObject.GetDataPresent(MozUrlFormat) && dataObject.GetData(MozUrlFormat) is MemoryStream moz)
			return Decode(moz, Encoding.Unicode);

		if (dataObject.GetDataPresent(UrlFormat) && dataObject.GetData(UrlFormat) is MemoryStream ansi)
			return Decode(ansi, Encoding.Default);

		return null;
	}

	private static string? Decode(MemoryStream stream, Encoding encoding)
	{
		string text = encoding.GetString(stream.ToArray());
		int end = text.IndexOfAny(['\0', '\r', '\n']);
		string url = (end >= 0 ? text.Substring(0, end) : text).Trim();
		return url.Length == 0 ? null : url;
	}
}
