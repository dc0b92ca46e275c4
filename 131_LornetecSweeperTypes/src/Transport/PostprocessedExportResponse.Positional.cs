/*
 * Positional record of exporter kind, file name, extension and bytes; record equality compares
 * Bytes by reference.
 */
using Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.Types.Transport
{
    public record PostprocessedExportResponse(
            EMetadataExporterKind Exporter,
            string FileName,
            string FileExtension,
            byte[] Bytes
        );
}
