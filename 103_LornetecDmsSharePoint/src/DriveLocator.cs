/*
 * Identifies a SharePoint file by a drive ID plus item ID and writes both into a caller-supplied
 * name/value collection.
 */
using System.Collections.Specialized;

namespace Lornetec.Dms.SharePoint;

internal readonly struct DriveLocator : ISharePointFileLocator
{
    public string DriveId { get; }

    public string DriveItemId { get; }

    public DriveLocator(string driveId, string driveItemId)
    {
        DriveId = driveId;
        DriveItemId = driveItemId;
    }

    public void ExportValues(NameValueCollection exportCollection)
    {
        // NameValueCollection.Add appends rather than replaces, so repeated exports pile up values
        // per key.
        exportCollection.Add("driveId", DriveId);
        exportCollection.Add("driveItemId", DriveItemId);
    }
} // struct DriveLocator
