/*
 * Declares a contract that attaches to a TransportHost with a SettingsBinder and separately
 * produces ISetting values through CreateSettings.
 */
using System.Collections.Generic;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IShellTransportContributor
    {
        void Attach(TransportHost transport, SettingsBinder binder);
        IEnumerable<ISetting> CreateSettings();
    }
}
