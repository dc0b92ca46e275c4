using System.Collections.Specialized;

namespace Lornetec.Dms.SharePoint;

/// <summary>
/// Serializes a service that saves or opens a file.
/// </summary>
internal interface ISharePointFileLocator
{
	/// <summary>
	/// Exports essential properties about a file as a <see cref="NameValueCollection"/>
	/// </summary>
	/// <param name="exportCollection"></param>
	void ExportValues(NameValueCollection exportCollection);
}
