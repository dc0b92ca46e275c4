namespace Lornetec.Identity;

using System;

/// <summary>
/// Host-cancel and in-flight-change surface consumers hand to anything that needs to
/// know whether a user-driven interactive sign-in is outstanding.
/// </summary>
public interface IInteractiveSignInController
{
    /// <summary>Cancel the outstanding interactive prompt, if any.</summary>
    void CancelInteractive();

    /// <summary>
    /// Fires with <c>true</c> when an interactive sign-in begins and <c>false</c> when
    /// it ends. UI-bound consumers are responsible for marshalling to their dispatcher.
    /// </summary>
    event Action<Boolean> InteractiveInFlightChanged;
}
