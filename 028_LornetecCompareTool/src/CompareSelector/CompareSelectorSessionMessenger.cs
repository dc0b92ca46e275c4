/*
 * Passes messages between the compare selector's view models through a messenger owned by each
 * instance, so a send reaches only recipients registered on that same instance.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace Lornetec.CompareTool.CompareSelector
{
    public sealed class CompareSelectorSessionMessenger : ICompareSelectorSessionMessenger
    {
        /// <summary>
        /// A new instance rather than the shared default one; it holds recipients weakly, so
        /// registering does not keep them alive.
        /// </summary>
        private readonly WeakReferenceMessenger messenger = new();

        public void Send<TMessage>(TMessage message) where TMessage : class
        {
            this.messenger.Send(message);
        }

        public void Register<TRecipient, TMessage>(TRecipient recipient, MessageHandler<TRecipient, TMessage> handler)
            where TRecipient : class
            where TMessage : class
        {
            this.messenger.Register(recipient, handler);
        }

        public void UnregisterAll(object recipient)
        {
            this.messenger.UnregisterAll(recipient);
        }
    }
}
