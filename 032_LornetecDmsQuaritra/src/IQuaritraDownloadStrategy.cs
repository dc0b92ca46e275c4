/*
 * Declares one asynchronous operation that writes the file a descriptor points to into a
 * destination path, honouring cancellation.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Quaritra
{
    public interface IQuaritraDownloadStrategy
    {
        Task DownloadAsync(QuaritraFileDescriptor descriptor, FilePath destination, CancellationToken cancellationToken);
    }
}
