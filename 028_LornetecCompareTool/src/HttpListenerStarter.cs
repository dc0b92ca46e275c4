/*
 * Starts the HTTP listener once the licence enables communication, either on an explicit TryStart
 * call or on a background task after any licence change.
 */
extern alias activation;
#region usings

using Lornetec.CompareTool.Activation;
using activation::Lornetec.Licensing.Activation.Activator;
using log4net;
using Lornetec.Licensing.Validation;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace Lornetec.CompareTool;

public sealed class HttpListenerStarter
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(HttpListenerStarter));
    private readonly Func<LicensedFeatures> _licensedFeatures;
    private readonly Action _startListener;
    private int _started;

    public HttpListenerStarter(Func<LicensedFeatures> licensedFeatures,
        ILicenseEvents licenseEvents,
        Action startListener)
    {
        _licensedFeatures = licensedFeatures;
        _startListener = startListener;
        licenseEvents.Changed += LicenseEvents_Changed;
    }

    private void LicenseEvents_Changed(object? sender, LicenseSnapshot e)
    {
        Task.Run(TryStart);
    }

    public void TryStart()
    {
        // Checked before the started flag is set, so a call made while communication is disabled
        // leaves a later licence change free to start the listener.
        if (!_licensedFeatures.Invoke().CommunicationEnabled)
        {
            Log.Info($"Communication is disabled. Http listener not starting.");
            return;
        }

        // Atomic swap so concurrent calls from licence-change tasks start the listener at most
        // once; the flag is never cleared here.
        if (Interlocked.Exchange(ref _started, 1) == 1) return;
        _startListener();
    }
}
