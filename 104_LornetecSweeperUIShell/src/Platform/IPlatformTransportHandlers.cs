/*
 * Declares a contract that registers against a given TransportHost through Register.
 */
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IPlatformTransportHandlers
    {
        void Register(TransportHost transport);
    }
}
