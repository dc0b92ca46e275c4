/*
 * Typed layer over the string-based listener. Derived listeners keep the base constructor's string
 * callback. The static Send and SendAsync helpers turn a TMessage into a string with ToJson and
 * pass it to the base class's string overloads on the given loopback port.
 */
using System;
using JetBrains.Annotations;
using System.Threading.Tasks;
using Lornetec.Json;

namespace Lornetec.Utilities.NetFramework
{
    [UsedImplicitly]
    public abstract class TCPMessageListener<TMessage> : TCPMessageListener
    {
        protected TCPMessageListener(int? port, Action<string> messageReceivedCallback)
            : base(port, messageReceivedCallback)
        {
        }

        protected static void Send(int port, TMessage message)
        {
            Send(port, message.ToJson());
        }

        [UsedImplicitly]
        protected static Task SendAsync(int port, TMessage message)
        {
            return SendAsync(port, message.ToJson());
        }
    }
}
