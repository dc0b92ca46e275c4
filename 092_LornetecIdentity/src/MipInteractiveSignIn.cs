namespace Lornetec.Identity;

using System;

/// <summary>
/// Adapter around the coordinator's narrow interactive-state interface, so
/// consumers need not duplicate this wrapper.
/// </summary>
public sealed class MipInteractiveSignIn : IInteractiveSignInController
{
    /// <summary>
    /// Holds no state of its own; every call and subscription goes straight to the wrapped
    /// controller.
    /// </summary>
    private readonly IInteractiveSignInController coordinator;

    /// <summary>Adapts the coordinator's narrow interactive-state controller.</summary>
    public MipInteractiveSignIn(IInteractiveSignInController coordinator)
    {
        this.coordinator = coordinator;
    }

    /// <inheritdoc />
    public void CancelInteractive() => this.coordinator.CancelInteractive();

    /// <inheritdoc />
    public event Action<Boolean> InteractiveInFlightChanged
    {
        // Handlers attach to the wrapped controller's event, so removal needs the same delegate
        // instance that was added.
        add => this.coordinator.InteractiveInFlightChanged += value;
        remove => this.coordinator.InteractiveInFlightChanged -= value;
    }
}
