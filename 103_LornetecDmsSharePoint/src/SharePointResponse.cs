/*
 * Shared contract for SharePoint call results, reporting only whether the call succeeded.
 */
using log4net;
using Microsoft.Graph;

namespace Lornetec.Dms.SharePoint
{
    public interface SharePointResponse
    {
        bool Succeeded { get; }
    }
}
