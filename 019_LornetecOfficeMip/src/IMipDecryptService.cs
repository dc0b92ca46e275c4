/*
 * Defines a disposable, cancellable contract for decrypting a file asynchronously to a temporary
 * location.
 */
namespace Lornetec.Office.Mip;

public interface IMipDecryptService : IDisposable
{
    Task<MipDecryptResult> DecryptToTempAsync(string inputPath, MipRequestContext ctx, CancellationToken ct);
}
