/*
 * Identifies a SharePoint file by a single URL and exports it under the "url" key into a
 * caller-supplied name/value collection.
 */
using System.Collections.Specialized;

namespace Lornetec.Dms.SharePoint;

internal readonly struct UrlLocator : ISharePointFileLocator
{
    public string Url { get; }

    public UrlLocator(string url)
    {
        Url = url;
    }

    public void ExportValues(NameValueCollection exportCollection)
    {
        exportCollection.Add("url", Url);
    }
} // struct UrlLocator
