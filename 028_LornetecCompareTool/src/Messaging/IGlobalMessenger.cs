using System;
using CommunityToolkit.Mvvm.Messaging;

namespace Lornetec.CompareTool.Messaging;

/// <summary>
/// Application-scoped message bus for cross-layer communication between ViewModels and services.
/// 
/// Messages should be immutable records.
/// </summary>
public interface IGlobalMessenger
{
    /// <summary>
    /// Sends to every recipient registered for TMessage without a token.
    /// </summary>
    void Send<TMessage>(TMessage message) where TMessage : class;

    /// <summary>
    /// Reaches only recipients registered with an equal token, so use it to address one channel or
    /// instance.
    /// </summary>
    void Send<TMessage, TToken>(TMessage message, TToken token)
        where TMessage : class
        where TToken : IEquatable<TToken>;

    /// <summary>
    /// The handler gets the recipient as a parameter, so it need not capture this; unregister with
    /// UnregisterAll.
    /// </summary>
    void Register<TRecipient, TMessage>(TRecipient recipient, MessageHandler<TRecipient, TMessage> handler)
        where TRecipient : class
        where TMessage : class;

    void Register<TRecipient, TMessage, TToken>(
        TRecipient recipient,
        TToken token,
        MessageHandler<TRecipient, TMessage> handler)
        where TRecipient : class
        where TMessage : class
        where TToken : IEquatable<TToken>;

    /// <summary>
    /// Unregisters a recipient from all message types.
    /// 
    /// Call in Dispose()/OnClosed()/OnUnloaded() to prevent memory leaks.
    /// </summary>
    /// <param name="recipient">The message recipient to unregister from all message types.</param>
    void UnregisterAll(object recipient);
}
