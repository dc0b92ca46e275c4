/*
 * Hands the transport to the shared MipFileNotices so its pushes have a destination, and registers
 * a mip.cancelSignIn command that cancels the current interactive sign-in. It contributes no
 * settings.
 */
using System;
using System.Collections.Generic;
using log4net;
using Lornetec.Identity;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Mip;
using Lornetec.Sweeper.UI.Settings;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.Sweeper.UI.Shell.Windows.Mip;

/// <summary>
/// Desktop transport contributor for MIP: attaches the file notices to the transport and handles
/// the webapp's request to cancel a pending interactive sign-in.
/// </summary>
internal sealed class MipTransportContributor : IShellTransportContributor
{
    // ReSharper disable once InconsistentNaming
    private static readonly ILog Log = LogManager.GetLogger(
        typeof(MipTransportContributor)
    );

    private readonly MipFileNotices _notices;
    /// <summary>
    /// A factory rather than an instance; it is called each time the cancel command arrives.
    /// </summary>
    private readonly Func<MipInteractiveSignIn> _signIn;

    public MipTransportContributor(MipFileNotices notices, Func<MipInteractiveSignIn> signIn)
    {
        _notices = notices;
        _signIn = signIn;
    }

    public void Attach(TransportHost transport, SettingsBinder binder)
    {
        _notices.AttachTransport(transport);

        transport.OnCommand(
            "mip.cancelSignIn",
            _ =>
            {
                // Errors from getting or cancelling the sign-in are logged and swallowed, so the
                // command does not throw back into the transport.
                try
                {
                    _signIn().CancelInteractive();
                }
                catch (Exception exception)
                {
                    Log.Error("Failed to handle mip.cancelSignIn", exception);
                }
            }
        );
    }

    public IEnumerable<ISetting> CreateSettings() => [];
}
