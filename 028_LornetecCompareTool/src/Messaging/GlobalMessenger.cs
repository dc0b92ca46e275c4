/*
 * Forwards every send, register and unregister call to WeakReferenceMessenger.Default, the
 * process-wide instance, so all GlobalMessenger objects share one set of registrations.
 * Registration holds recipients weakly, so it does not keep them alive.
 */
#nullable enable
using System;
using CommunityToolkit.Mvvm.Messaging;

namespace Lornetec.CompareTool.Messaging;

/// <summary>
/// Application-wide messenger implementation using CommunityToolkit.Mvvm.WeakReferenceMessenger.
/// Uses weak references to prevent memory leaks while enabling decoupled cross-component communication.
/// </summary>
public sealed class GlobalMessenger : IGlobalMessenger
{
    public void Send<TMessage>(TMessage message)
        where TMessage : class
    {
        WeakReferenceMessenger.Default.Send(message);
    }

    /// <summary>
    /// Delivered only to handlers registered with a token equal to this one; registrations without
    /// a token do not receive it.
    /// </summary>
    public void Send<TMessage, TToken>(TMessage message, TToken token)
        where TMessage : class
        where TToken : IEquatable<TToken>
    {
        WeakReferenceMessenger.Default.Send<TMessage, TToken>(message, token);
    }

    public void Register<TRecipient, TMessage>(
        TRecipient recipient,
        MessageHandler<TRecipient, TMessage> handler)
        where TRecipient : class
        where TMessage : class
    {
        WeakReferenceMessenger.Default.Register(recipient, handler);
    }

    public void Register<TRecipient, TMessage, TToken>(
        TRecipient recipient,
        TToken token,
        MessageHandler<TRecipient, TMessage> handler)
        where TRecipient : class
        where TMessage : class
        where TToken : IEquatable<TToken>
    {
        WeakReferenceMessenger.Default.Register(recipient, token, handler);
    }

    /// <summary>
    /// Removes the recipient's handlers for every message type and token.
    /// </summary>
    public void UnregisterAll(object recipient)
    {
        WeakReferenceMessenger.Default.UnregisterAll(recipient);
    }
}
