/*
 * Keeps the document gate, artefact registry and file notices given at construction and passes
 * them to MipGateStep.RunAsync together with each call's handle and optional display path,
 * returning that task unchanged.
 */
using System.Threading.Tasks;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI;
using Lornetec.Sweeper.UI.Mip;
using Lornetec.Sweeper.UI.Shell.Platform;

namespace Lornetec.Sweeper.UI.Shell.Windows.Mip;

/// <summary>
/// Desktop <see cref="IMipPrologue"/>: runs <see cref="MipGateStep.RunAsync"/> with the
/// registered file notices.
/// </summary>
internal sealed class WindowsMipPrologue : IMipPrologue
{
    private readonly MipDocumentGate _gate;
    private readonly ArtefactRegistry _artefacts;
    private readonly IMipFileNotices _notices;

    public WindowsMipPrologue(
        MipDocumentGate gate,
        ArtefactRegistry registry,
        IMipFileNotices notices)
    {
        _gate = gate;
        _artefacts = registry;
        _notices = notices;
    }

    /// <summary>
    /// No work happens here; the whole result comes from MipGateStep.
    /// </summary>
    public Task<MipPrologue> RunAsync(ArtefactHandle handle, string? displayPath = null) =>
        MipGateStep.RunAsync(_gate, _artefacts, handle, displayPath, _notices);
}
