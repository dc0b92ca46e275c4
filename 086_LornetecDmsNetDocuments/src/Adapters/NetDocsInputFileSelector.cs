/*
 * Returns the descriptors from NetDocsService.OpenDocument sorted by document id, then by version
 * number, so each document's versions sit together in ascending order; the sort runs when the
 * result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Files;

#pragma warning disable IDE0130
namespace Lornetec.Dms.NetDocuments.Adapters
#pragma warning restore IDE0130
{
    public class NetDocsInputFileSelector : IInputFileSelector<NetDocsFileDescriptor>
    {
        private readonly NetDocsService netDocsService;

        public NetDocsInputFileSelector(NetDocsService netDocsService)
        {
            this.netDocsService = netDocsService;
        }

        public IEnumerable<NetDocsFileDescriptor> SelectFiles()
        {
            return netDocsService.OpenDocument().OrderBy(f => f.DocumentId).ThenBy(f => f.VersionNumber);
        }
    }
}
