using Autofac;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Ioc;
using Lornetec.Licensing;
using Lornetec.Licensing.Activation;
using Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Licensing.Activation.Server;
using Lornetec.Licensing.Store;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Bind.UI.Shell.Licensing;

/// <summary>
/// The engine's licence, behind the face the rest of it sees.
/// </summary>
/// <remarks>
/// This is an adapter over <c>Lornetec.Licensing</c>: the validation of a licence, its activation with a product key,
/// and the policy key a network administrator may set. It also checks the licence at start and once a day.
/// </remarks>
public sealed class BindLicenceService : IBindLicence, IDisposable
{
    private readonly LicenseActivator _activator;
    private readonly IOfflineLicenseValidator _validator;
    private readonly ILicenseEvents _events;
    private readonly DailyLicenseCheck _daily;
    private readonly IProductKeyPolicyReader _policyKeys;
    private readonly TimeProvider _clock;
    private Task<BindLicenceStatus>? _renewal;
    private volatile string? _policyKey;

    private readonly object _renewalLock = new();
    private DateTimeOffset _renewalAsked = DateTimeOffset.MinValue;

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(BindLicenceService));

    /// <summary>
    /// How long after one renewal before refusing a query another one may be asked for.
    /// </summary>
    internal static readonly TimeSpan RenewalInterval = TimeSpan.FromMinutes(1);

    /// <summary>
    /// The product name a licence must be for.
    /// </summary>
    public const string ProductName = "lornetec-bind";

    /// <summary>
    /// The registry namespace a network administrator defines the product key in.
    /// </summary>
    public const string PolicyNamespace = "Bind";

    /// <summary>
    /// Completes when the licence check at start has finished.
    /// </summary>
    public Task Started { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Raised when the licence may have changed.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// Makes a service over the device's licence.
    /// </summary>
    public BindLicenceService(BindLicenceDependencies parts)
    {
        // Resolved before the container is built, because the product key reader below is made
        // with it and ReadPolicy uses it directly.
        _policyKeys = parts.PolicyKeys ?? ProductKeyPolicyReaderFactory.Current;
        _clock = parts.Clock ?? TimeProvider.System;

        var settings = parts.Settings;

        var container = new ContainerBuilder();

        var container2 = new IocContainer(container);
        // The instances below are registered after the library's modules, so Autofac resolves them
        // in place of the modules' defaults.
        new LicenseValidationModule().Register(container2);
        new LicenseActivationModule().Register(container2);
        container.RegisterInstance(new LicencePath(parts.LicenceFolder))
            .As<IPersistentLicensePathProvider>();
        container.RegisterInstance(parts.Fingerprint ?? new DesktopSystemFingerprintProvider())
            .As<ISystemFingerprintProvider>();
        container.RegisterInstance(settings)
            .As<ILicenseActivationSettings>();
        container.RegisterInstance(new ProductKeyReader(new ProductKeyReaderConfig
            {
                GetActivatedProductKeyFunc = settings.GetActivatedProductKey,
                PolicyNamespace = PolicyNamespace
            }, _policyKeys))
            .As<IProductKeyReader>();
        container.RegisterInstance(new OfflineLicenseValidatorConfig
        {
            IsValidProduct = name => string.Equals(name, ProductName, StringComparison.OrdinalIgnoreCase),
        })
        ;
        container.RegisterInstance(new LicenseActivatorConfig
        {
            ManagedKeysReplace = _ => true,
        });
        // Optional parts are registered only when given; otherwise the library's own registration
        // stays in force.
        if (parts.Http is { } http) container.RegisterInstance(http).As<IHttpClientProvider>();
        // ExternallyOwned keeps the container from disposing the caller's signature checker.
        if (parts.Signatures is { } signatures) container.RegisterInstance(signatures).As<IEncryptionWrapper>().ExternallyOwned();
        if (parts.LicenceFile is { } licence) container.RegisterInstance(licence).As<ILicenseStore>();
        // The clock is also given to the library, so its renewal timing follows the same clock as
        // the gate.
        if (parts.Clock is { } clock) container.RegisterInstance(clock).As<TimeProvider>();

        var resolved = container.Build();
        _activator = resolved.Resolve<LicenseActivator>();
        _validator = resolved.Resolve<IOfflineLicenseValidator>();
        _events = resolved.Resolve<ILicenseEvents>();
        _daily = resolved.Resolve<DailyLicenseCheck>();

        _events.Changed += OnLicenceChanged;
    }

    /// <summary>
    /// Starts the licence check in the background.
    /// </summary>
    public void Start()
    {
        // Until this runs, Started is already complete and the gate does not wait. Task.Run keeps
        // a slow renewal from blocking the caller.
        Started = Task.Run(StartAsync);
    }

    private async Task StartAsync()
    {
        try
        {
            // The policy is read first so that a policy key is known to the activator and to
            // Status.
            ReadPolicy();

            _activator.OnStartup();

            // A valid licence is renewed when its interval is due, an invalid one because it is invalid.
            var trigger = _validator.Validate().Status == LicenseStatus.Valid
                ? LicenseRenewalTrigger.Interval
                : LicenseRenewalTrigger.LicenceInvalid;
            // The renewal's outcome is used only in the log below.
            var renewal = await _activator.RenewIfDue(trigger).ConfigureAwait(false);

            // The licence is validated again because the renewal may have rewritten it.
            var licence = _validator.Validate();
            Log.Info(licence.Status == LicenseStatus.Valid
                ? $"Licensed to {licence.CustomerName} until {licence.ExpiresOnUtc:u}{(licence.IsTrial ? ", a trial" : string.Empty)}."
                : $"Not licensed ({licence.Status}, {renewal.Outcome}).");
        }
        catch (Exception ex)
        {
            Log.Error("The licence check at start failed.\n" + FailureCause.Of(ex));
        }
        finally
        {
            // Raised in finally so that listeners hear of the check even when it failed.
            Changed?.Invoke();
        }

        // The daily check starts after the first validation.
        try
        {
            // A failure here is only logged and does not fault Started.
            _daily.Start();
        }
        catch (Exception ex)
        {
            Log.Error("The daily licence check did not start.\n" + FailureCause.Of(ex));
        }
    }

    /// <inheritdoc />
    public BindLicenceStatus Status
    {
        get
        {
            // Every read validates the licence again; nothing is cached.
            var licence = _validator.Validate();
            var licensed = licence.Status == LicenseStatus.Valid;
            // An invalid licence that still has an expiry date reports its own type and masked
            // key. With no expiry date, the masked policy key is reported instead.
            var describes = licensed || licence.ExpiresOnUtc is not null;
            // Days left are rounded up: a licence expiring in 36 hours reports 2, and one expiring
            // in 1 hour reports 1.
            return new BindLicenceStatus(
                licensed,
                licensed ? licence.CustomerName : null,
                licensed && licence.ExpiresOnUtc is { } expires
                    ? (int)Math.Ceiling((expires - DateTimeProvider.UtcNow).TotalDays)
                    : null,
                licensed && licence.IsTrial,
                false,
                licence.ExpiresOnUtc is { } expiresOn ? new DateTimeOffset(DateTime.SpecifyKind(expiresOn, DateTimeKind.Utc)) : null,
                licence.Status == LicenseStatus.Expired,
                _policyKey is not null,
                describes ? licence.LicenseType : null,
                describes ? licence.MaskedProductKey : _policyKey);
        }
    }

    /// <summary>
    /// Trims a product key and removes the product name prefix from it, if it has one.
    /// </summary>
    public static string NormalisedKey(string productKey)
    {
        // For example, "  LORNETEC-BIND: key " gives "key", with the prefix matched ignoring case.
        // A null key throws.
        var key = productKey.Trim();
        const string product = ProductName + ":";
        return key.StartsWith(product, StringComparison.OrdinalIgnoreCase)
            ? key[product.Length..].Trim()
            : key;
    }

    /// <inheritdoc />
    public async Task<BindActivationResult> ActivateAsync(string productKey)
    {
        // A key given here is recorded with the origin WrittenInConfigFile.
        var response = await _activator
            .Activate(NormalisedKey(productKey), ProductKeyOrigin.WrittenInConfigFile)
            .ConfigureAwait(false);

        // A null response counts as a failure, with the code "other".
        return response is { IsSuccess: true }
            ? new BindActivationResult(Status, null, null)
            : new BindActivationResult(Status, ErrorCode(response), response?.FriendlyErrorMessage ?? "The product key was not accepted.");
    }

    /// <inheritdoc />
    public Task<BindLicenceStatus> RenewBeforeRefusingAsync()
    {
        lock (_renewalLock)
        {
            // Callers that arrive while a renewal is running share that renewal's task.
            if (_renewal is { IsCompleted: false } underWay) return underWay;

            var now = _clock.GetUtcNow();
            // With the one-minute interval, a call 40 seconds after the last request gets the
            // current status, and a call 60 seconds after starts a new renewal. The first call
            // always renews, since _renewalAsked starts at MinValue.
            if (now - _renewalAsked < RenewalInterval) return Task.FromResult(Status);

            // The time is taken when the renewal is asked for, so the interval counts from its
            // start, not its end.
            _renewalAsked = now;
            return _renewal = RenewForGateAsync();
        }
    }

    /// <summary>
    /// Renews the licence before a query is refused, and reads it after.
    /// </summary>
    private async Task<BindLicenceStatus> RenewForGateAsync()
    {
        try
        {
            // Read again so that a key the administrator set after start is used.
            ReadPolicy();
            await _activator.RenewIfDue(LicenseRenewalTrigger.RequestedNow).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A failure is only logged, and the status is then read from the licence as it stands.
            Log.Warn("The licence renewal before refusing a query failed.\n" + FailureCause.Of(ex));
        }

        return Status;
    }

    /// <inheritdoc />
    public BindLicenceStatus Deactivate()
    {
        _activator.Deactivate().GetAwaiter().GetResult();
        return Status;
    }

    /// <summary>
    /// Reads the policy key anew.
    /// </summary>
    private void ReadPolicy()
    {
        try
        {
            // Only the first policy key is used, and it is masked before it is kept. The field is
            // volatile because Status reads it on other threads.
            _policyKey = _policyKeys.ReadPolicyKeys(PolicyNamespace)
                .FirstOrDefault() is { } key ? LicenseSnapshot.MaskProductKey(key.Value) : null;
        }
        catch (Exception ex)
        {
            // The policy key read before is kept.
            Log.Warn("The product key policy could not be read.\n" + FailureCause.Of(ex));
        }
    }

    private void OnLicenceChanged(object? sender, LicenseSnapshot _)
    {
        try
        {
            // A listener's exception is logged here rather than passed back into the library
            // raising the event.
            Changed?.Invoke();
        }
        catch (Exception ex)
        {
            Log.Warn("A licence change listener failed.\n" + FailureCause.Of(ex));
        }
    }

    private static string ErrorCode(ActivationResponse? response)
    {
        return response?.ErrorType switch
        {
            ActivationErrorType.CouldNotConnect => "couldNotConnect",
            ActivationErrorType.TooManyActivations => "tooMany",
            ActivationErrorType.LicenseNotFound => "notFound",
            ActivationErrorType.ProductMismatch => "productMismatch",
            ActivationErrorType.ActivationPeriodEnded => "expired",
            _ => "other",
        };
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Unsubscribed first, so no change is forwarded while the daily check is being disposed.
        _events.Changed -= OnLicenceChanged;
        _daily.Dispose();
    }

    /// <summary>
    /// The path of the licence file, in the licence folder.
    /// </summary>
    private sealed class LicencePath(string folder) : IPersistentLicensePathProvider
    {
        public string GetPath()
        {
            // Creates the folder if it is missing and does nothing if it exists, so the licence
            // file can be written on first use.
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "license.json");
        }
    }
}
