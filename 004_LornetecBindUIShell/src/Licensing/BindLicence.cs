using System;
using System.Globalization;
using System.Threading.Tasks;
using Lornetec.Bind.Types;
using Lornetec.Licensing;
using Lornetec.Licensing.Validation;

namespace Lornetec.Bind.UI.Shell.Licensing;

/// <summary>
/// Bind's licence status (REQ-BIND-050). Two orthogonal flags.
/// <see cref="Licensed"/>: official collateral when true, preview otherwise. <see cref="Expired"/>:
/// when true, new matters are refused while opening still works. The banner reads these plus
/// <see cref="LicensedTo"/> and <see cref="DaysRemaining"/>. It never names the signing pipeline,
/// REQ-BIND-051.
/// </summary>
/// <param name="Licensed">True once a product key has been activated on this machine.</param>
/// <param name="LicensedTo">
/// The subscriber name, from the policy's Recipient. Absent when not licensed.
/// </param>
/// <param name="DaysRemaining">
/// Whole UTC days until the trial ends, or the signed policy expires; absent for a perpetual, held,
/// or unlicensed installation.
/// </param>
/// <param name="IsTrial">
/// True while this installation runs without a website key, on the thirty-day install trial.
/// </param>
/// <param name="Preview">
/// True for an Admin Editor window: the whole currency is preview regardless of the licence, and that
/// is what the banner reads, not <see cref="Licensed"/>. Only ever true on such a window; a normal
/// window keeps <see cref="Licensed"/>. Made all at once by <see cref="BindLicences.For"/>.
/// </param>
/// <param name="ExpiresOn">
/// When the trial or a subscription ends, UTC. Absent for a perpetual licence, the install trial,
/// and preview; present after a website activation or the signed-file trial's own end.
/// </param>
/// <param name="Expired">
/// True once <see cref="ExpiresOn"/> has passed. Opening work is never affected, REQ-BIND-053.
/// </param>
/// <param name="KeyFromPolicy">
/// True when activation wrote a product key obtained from the signed policy download rather than one
/// the user typed (REQ-BIND-055). The Settings page reads this to word the key display as held by the
/// licence policy rather than as one the user entered; the key itself is stored as usual and never
/// surfaced. False for a user-typed key, an install trial, and preview.
/// </param>
/// <param name="LicenceType">
/// The licence type the status was built from: for a website activation or payment code the
/// Account API's label (Individual, Lawyer, Law firm, Business, Dev Subscriber), and for a signed
/// offline key the token's type (trialing, permanent, enterprise, ...). The About screen shows it
/// verbatim, so the label is capitalised at the seam rather than re-cased there. Absent for the
/// install trial, preview, and the lenient unsigned fallback.
/// </param>
/// <param name="ProductKey">
/// The held key, carried for display and the About screen's copy; it is the same key the store keeps.
/// </param>
public sealed record BindLicenceStatus(
    bool Licensed,
    string? LicensedTo = null,
    int? DaysRemaining = null,
    bool IsTrial = false,
    bool Preview = false,
    DateTimeOffset? ExpiresOn = null,
    bool Expired = false,
    bool KeyFromPolicy = false,
    string? LicenceType = null,
    string? ProductKey = null)
{
    /// <summary>
    /// This status as the wire DTO the Admin Export and the settings sub-page serve: the same fields
    /// named for the HTTP layer, with a null flag omitted rather than sent false.
    /// </summary>
    public LicenceStatusDto ToDto() => new()
    {
        Licensed = Licensed,
        Preview = Preview ? true : null,
        LicensedTo = LicensedTo,
        ExpiresOn = ExpiresOn.HasValue
            ? ExpiresOn.Value.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : null,
        DaysRemaining = DaysRemaining,
        Expired = Expired ? true : null,
        Trial = IsTrial ? true : null,
        KeyFromPolicy = KeyFromPolicy ? true : null,
        LicenceType = LicenceType,
        ProductKey = ProductKey,
    };
}

/// <summary>
/// The outcome of an activation: the status it left behind, and the error when it did not succeed.
/// </summary>
/// <param name="Status">The licence status after the attempt.</param>
/// <param name="ErrorCode">The error's code; absent on success.</param>
/// <param name="ErrorMessage">The error's wording for the user; absent on success.</param>
public sealed record BindActivationResult(
    BindLicenceStatus Status,
    string? ErrorCode = null,
    string? ErrorMessage = null)
{
    /// <summary>True when the activation carried no error code.</summary>
    public bool Success => ErrorCode == null;

    /// <summary>
    /// This result as the wire response: the status's DTO, the error code parsed case-insensitively
    /// into the wire's error, an unrecognised code mapped to the generic one.
    /// </summary>
    public LicenceActivateResponse ToDto() => new()
    {
        Status = Status.ToDto(),
        Error = ErrorCode != null
            ? (Enum.TryParse(ErrorCode, true, out LicenceActivateError parsed)
                ? parsed
                : LicenceActivateError.Unknown)
            : null,
        Message = ErrorMessage,
    };
}

/// <summary>
/// The licence the shell asks for its status, and through which a product key is activated or
/// removed.
/// </summary>
public interface IBindLicence : IDisposable
{
    /// <summary>Begins whatever loading the licence needs.</summary>
    void Start();

    /// <summary>Completes once the licence has loaded its status.</summary>
    Task Started { get; }

    /// <summary>The current status.</summary>
    BindLicenceStatus Status { get; }

    /// <summary>Raised when <see cref="Status"/> changes.</summary>
    event Action Changed;

    /// <summary>Activates <paramref name="productKey"/>.</summary>
    Task<BindActivationResult> ActivateAsync(string productKey);

    /// <summary>Removes the held key and returns the status after.</summary>
    BindLicenceStatus Deactivate();

    /// <summary>
    /// Gives the licence a chance to renew before a new matter is refused; by default the current
    /// status.
    /// </summary>
    public Task<BindLicenceStatus> RenewBeforeRefusingAsync() => Task.FromResult(Status);
}

/// <summary>Picks the licence a window runs with.</summary>
internal static class BindLicences
{
    /// <summary>
    /// An Admin Editor window is always preview. Otherwise a required licence is the real one; when
    /// not required, the stand-in if asked for, or preview.
    /// </summary>
    public static IBindLicence For(bool adminEditor, bool standIn, bool required, Func<IBindLicence> real)
    {
        // Checked before anything else, so an Admin Editor window gets preview even when a licence
        // is required, and the real licence is never built for it.
        if (adminEditor)
        {
            return new PreviewBindLicence();
        }

        if (required)
        {
            return real();
        }

        return standIn ? new StandInBindLicence() : new PreviewBindLicence();
    }
}

/// <summary>The preview licence: licensed and preview, and refuses every product key.</summary>
public sealed class PreviewBindLicence : IBindLicence
{
    /// <summary>The error code an activation on a preview gets.</summary>
    public const string PreviewError = "preview";

    /// <summary>
    /// Preview has nothing to load. Callers can still call Start and await Started the same way as
    /// with the real licence.
    /// </summary>
    public void Start()
    {
    }

    public Task Started => Task.CompletedTask;

    /// <summary>
    /// The status never changes, so there is nothing to raise. Handlers are not kept at all, so a
    /// subscriber is never held alive by this object.
    /// </summary>
    public event Action? Changed
    {
        add { }
        remove { }
    }

    /// <summary>
    /// Every key is refused, blank or not, and the status is unchanged. The PreviewError code makes
    /// Success false.
    /// </summary>
    public Task<BindActivationResult> ActivateAsync(string productKey) =>
        Task.FromResult(new BindActivationResult(
            Status, PreviewError, "This preview of Lornetec Bind needs no product key."));

    public BindLicenceStatus Deactivate() => Status;

    public void Dispose()
    {
    }

    /// <summary>
    /// Licensed is true so preview is not treated as unlicensed. The banner reads Preview instead.
    /// The same instance is returned for the object's whole life.
    /// </summary>
    public BindLicenceStatus Status { get; } = new(true, Preview: true);
}

/// <summary>
/// A stand-in licence held in memory: any non-blank key activates it, and deactivating returns it to
/// unlicensed.
/// </summary>
public sealed class StandInBindLicence : IBindLicence
{
    /// <summary>
    /// One shared unlicensed status. Records are immutable, so every reset can reuse it.
    /// </summary>
    private static readonly BindLicenceStatus NotLicensed = new(false);

    public void Start()
    {
    }

    public Task Started => Task.CompletedTask;

    public event Action? Changed;

    public Task<BindActivationResult> ActivateAsync(string productKey)
    {
        // Null, empty or whitespace keys are refused with the status unchanged and Changed not
        // raised.
        if (string.IsNullOrWhiteSpace(productKey))
        {
            return Task.FromResult(new BindActivationResult(Status, "notFound", "Enter a product key."));
        }

        // Only the trimmed, masked key is kept. The name and type are fixed. With no ExpiresOn,
        // this status never expires.
        Status = new BindLicenceStatus(
            true,
            "Walk Firm",
            LicenceType: "user",
            ProductKey: LicenseSnapshot.MaskProductKey(productKey.Trim()));
        // Raised after Status is assigned, so handlers read the new status. It is raised on every
        // successful activation, even one that repeats the same key.
        Changed?.Invoke();
        return Task.FromResult(new BindActivationResult(Status));
    }

    /// <summary>
    /// The assignment's value is returned, so the caller gets NotLicensed back.
    /// </summary>
    public BindLicenceStatus Deactivate() => Status = NotLicensed;

    public void Dispose()
    {
    }

    /// <summary>
    /// Starts unlicensed until a non-blank key is activated.
    /// </summary>
    public BindLicenceStatus Status { get; private set; } = NotLicensed;
}
