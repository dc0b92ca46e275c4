namespace Lornetec.Licensing.Validation;

/// <summary>
/// A read-only projection of the licence file and a single offline validation.
/// Separate from LicenseActivation (data clas): the backend applies
/// it and must not be able to mutate it.
/// </summary>
public sealed record LicenseSnapshot
{
	/// <summary>
	/// Shared instance for "no licence file"; records are immutable so one copy serves every
	/// caller.
	/// </summary>
	public static readonly LicenseSnapshot Missing = new() { Status = LicenseStatus.Missing };

	/// <summary>
	/// Distinguishes "no file" (Missing) from "file exists but can't be read"
	/// (Unreadable): eg sharing violation while another process writes it.
	/// </summary>
	public static LicenseSnapshot Unreadable(string? readError) =>
		new() { Status = LicenseStatus.Unreadable, ReadError = readError };

	/// <summary>
	/// The outcome of the offline check; the other fields are informational and may be set even
	/// when this is not Valid.
	/// </summary>
	public LicenseStatus Status { get; init; }

	/// <summary>
	/// The activation's signature checked out. Not the same
	/// as Status == Valid (dates, machine).
	/// </summary>
	public bool SignatureVerified { get; init; }

	// --- From the activation ---
	/// <summary>
	/// Raw ProductName from the signed blob.
	/// </summary>
	public string? Product { get; init; }

	/// <summary>Base product derived from the signed product name (the activation itself only knows trial/non-trial).</summary>
	public LicenseTier Tier { get; init; }

	/// <summary>
	/// Taken from the activation, not derived from Product or Tier.
	/// </summary>
	public bool IsTrial { get; init; }
	public string? CustomerName { get; init; }

	/// <summary>Masked so the key never leaks into logs or the UI.</summary>
	public string? MaskedProductKey { get; init; }

	/// <summary>
	/// Copied unchanged from the activation.
	/// </summary>
	public string? LicenseType { get; init; }

	// --- Dates (UTC) ---
	/// <summary>Hard end date of the activation.</summary>
	public DateTime? ExpiresOnUtc { get; init; }

	/// <summary>
	/// End of the check + grace window.
	/// Null for never-check activations and for activations without an activation date.
	/// </summary>
	public DateTime? GracePeriodEndUtc { get; init; }

	// --- Activation identity and window parameters ---
	public string? ActivationId { get; init; }
	/// <summary>
	/// Null when the activation carries no readable activation date.
	/// </summary>
	public DateTime? ActivatedOnUtc { get; init; }

	/// <summary>-1 when the activation says "never check".</summary>
	public int? CheckPeriodDays { get; init; }

	/// <summary>
	/// Copied as stored; only meaningful together with ActivatedOnUtc and CheckPeriodDays.
	/// </summary>
	public int? GracePeriodDays { get; init; }

	// --- Raw pieces kept for later phases/UI only ---
	public string? StoredText { get; init; }
	/// <summary>
	/// Message of the exception that made the file unreadable; set only on Unreadable snapshots.
	/// </summary>
	public string? ReadError { get; init; }
	/// <summary>
	/// Kept internal so callers outside the assembly only see the projected fields.
	/// </summary>
	internal LicenseActivation? Activation { get; init; }

	/// <summary>
	/// Omits customer name and key so the string can go into logs.
	/// </summary>
	public override string ToString() =>
		$"LicenseSnapshot {{ Status = {Status}, Product = {Product}, Tier = {Tier}, ActivationId = {ActivationId}, ExpiresOnUtc = {ExpiresOnUtc:O} }}";

	/// <summary>
	/// Masks a product key: keeps the last five characters and replaces the rest
	/// with a fixed mask.
	/// </summary>
	public static string MaskProductKey( string key )
	{
		// Keys shorter than five characters would expose the whole key, so they are reported as
		// "Unknown".
		if ( string.IsNullOrEmpty( key ) || key.Length < 5 )
			return "Unknown";

		// Example: "ABCDE-12345" becomes "XXXXX-XXXXX-XXXXX-XXXXX-12345".
		return "XXXXX-XXXXX-XXXXX-XXXXX-" + key.Substring( key.Length - 5 );
	}
}
