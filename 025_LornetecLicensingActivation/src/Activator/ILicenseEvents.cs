using Lornetec.Licensing.Validation;
using System;

namespace Lornetec.Licensing.Activation.Activator;

/// <summary>
/// Publishes the active license's snapshot whenever a license authorization state changes. Subscribers react without polling the
/// host's <see cref="ILicenseValidator"/> — host UI updates, engine recompress providers, etc.
/// <para>
/// Fires when activation, deactivation, renewal, or validation-cache invalidation shifts the license authorization state.
/// Failed <see cref="ILicenseActivator.Activate"/> / <see cref="ILicenseActivator.RenewIfDue"/> calls that left state untouched do not
/// fire. Antecedents of state-driven events: activation, renewal (<see cref="ILicenseActivator.RenewIfDue"/>), deactivation, clock-back
/// invalidation (<see cref="ILicenseValidator.Validate"/>), cache invalidation (<see cref="ILicenseValidator.Refresh"/> /
/// <see cref="ILicenseValidator.ClearActiveLicense"/> / <see cref="ILicenseValidator.ClearWhenStale"/>).
/// Subscribe via <see cref="Lornetec.Settings.WeakEventManager{TEvent}"/> when storing in long-lived state to
/// avoid retain cycles with short-lived subscribers.
/// </para>
/// </summary>
public interface ILicenseEvents
{
    /// <summary>
    /// The snapshot is passed as the event argument, so handlers need not query the validator; the
    /// event is nullable and may have no subscribers.
    /// </summary>
    event EventHandler<LicenseSnapshot>? Changed;
}
