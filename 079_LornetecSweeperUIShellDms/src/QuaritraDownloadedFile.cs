using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>One downloaded Renvobex 365 document: the file name, its bytes and its DMS origin.</summary>
/// <param name="Path">File name of the downloaded document.</param>
/// <param name="Bytes">Document bytes.</param>
/// <param name="Origin">DMS file-origin wire shape of the document.</param>
internal sealed record QuaritraDownloadedFile(string Path, byte[] Bytes, DmsFileOriginDto Origin);
