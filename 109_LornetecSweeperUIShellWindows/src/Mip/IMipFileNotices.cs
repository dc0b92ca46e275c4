/*
 * Reports per-artefact detection results and scopes decrypt work through a returned disposable.
 */
using System;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Windows.Mip;

public interface IMipFileNotices
{
    void Publish(ArtefactHandle handle, bool detected, string? decryptedAs);

    IDisposable BeginDecrypt(ArtefactHandle handle);
}
