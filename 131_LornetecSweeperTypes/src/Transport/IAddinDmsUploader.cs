/*
 * Asynchronously uploads bytes for a path and exporter kind; protectionStripped defaults to false.
 */
using System.Threading.Tasks;
using Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.Types.Transport
{
    public interface IAddinDmsUploader
    {
        Task<PostprocessedExportResponse> Upload(string path, byte[] bytes, EMetadataExporterKind exporter, bool protectionStripped = false);
    }
}
