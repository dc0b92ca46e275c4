namespace Lornetec.Office.Mip;

using Lornetec.Identity;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The managed MIP SDK behind <see cref="IMipDecryptService"/>: a file the header sniff does not find
/// RMS-protected is refused as not protected; a protected one is opened through the engine (bound to the
/// signed-in account), its protection removed and the plaintext committed into the request's target directory.
/// </summary>
internal sealed class MipDecryptService : IMipDecryptService
{
    private readonly IMipEngineOperations engine;

    public MipDecryptService(IAuthCoordinator auth, MipOptions options, string dataDirectory)
        : this(new MipSdkEngineOperations(auth, options, dataDirectory))
    {
    }

    internal MipDecryptService(IMipEngineOperations engine)
    {
        this.engine = engine;
    }

    public async Task<MipDecryptResult> DecryptToTempAsync(string inputPath, MipRequestContext ctx, CancellationToken ct)
    {
        var sniff = MipSniffer.Classify(inputPath);
        if (sniff.Class != MipFileClass.RmsProtected)
        {
            throw new MipNotProtectedException(sniff.Evidence ?? "The file is not protected.");
        }

        var outputPath = Path.Combine(ctx.TargetDirectory, Path.GetFileName(inputPath));
        engine.BeginRequest(ctx.Auth, ct);
        try
        {
            using var handler = await engine.OpenAsync(inputPath, ctx, ct).ConfigureAwait(false)
                ?? throw new MipNotSupportedException("The protection engine could not open the file.");
            ct.ThrowIfCancellationRequested();
            handler.RemoveProtection();
            if (!await handler.CommitAsync(outputPath).ConfigureAwait(false))
            {
                throw new MipNotSupportedException("The protection engine wrote no decrypted copy.");
            }

            return new MipDecryptResult(outputPath, Path.GetFileName(inputPath), null, Path.GetExtension(outputPath));
        }
        catch (Exception ex) when (ex is not MipException and not OperationCanceledException
            and not IOException and not UnauthorizedAccessException)
        {
            // An auth failure recorded by the delegate explains the SDK's error better than the SDK does.
            throw engine.TakeLastAuthFailure() ?? (Exception)new MipNotSupportedException(ex.Message, ex);
        }
        finally
        {
            engine.EndRequest();
        }
    }

    public void Dispose() => engine.Dispose();
}
