using CommunityToolkit.Mvvm.Messaging;

namespace Lornetec.CompareTool.CompareSelector
{
    /// <summary>
    /// Messages shared only by the parts of one compare selector session.
    /// </summary>
    public interface ICompareSelectorSessionMessenger
    {
        void Send<TMessage>(TMessage message) where TMessage : class;

        void Register<TRecipient, TMessage>(TRecipient recipient, MessageHandler<TRecipient, TMessage> handler)
            where TRecipient : class
            where TMessage : class;

        void UnregisterAll(object recipient);
    }
}
