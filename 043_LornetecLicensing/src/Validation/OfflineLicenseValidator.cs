using log4net;

using Lornetec.Licensing.Store;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Licensing.Validation;

/// <summary>
/// The client-side offline validator: the read-only half (licence -> snapshot).
/// Does not know what product it is: the product list and the
/// name->tier map are injected via OfflineLicenseValidatorConfig. It
/// never mutates the activation.
/// </summary>
public sealed class OfflineLicenseValidator : IOfflineLicenseValidator
{
	/// <summary>
	/// Messages here never include the product key.
	/// </summary>
	private static readonly ILog _Logger = LogManager.GetLogger( typeof( OfflineLicenseValidator ) );

	private readonly Lornetec.Licensing.Store.ILicenseStore _licenseStore;
	private readonly IActivationVerifier _activationVerifier;
	private readonly OfflineLicenseValidatorConfig _config;

	/// <summary>
	/// Tests/diagnostics: any ILicenseStore shaped thing. Production uses Create().
	/// </summary>
	internal OfflineLicenseValidator(
		Lornetec.Licensing.Store.ILicenseStore licenseStore
		, IActivationVerifier activationVerifier
		, OfflineLicenseValidatorConfig config )
	{
		_licenseStore = licenseStore;
		_activationVerifier = activationVerifier;
		_config = config;
	}

	/// <summary>
	/// Wire build: reads the file with the given provider, verifies against the fingerprint.
	/// </summary>
	public static OfflineLicenseValidator Create( Store.IPersistentLicensePathProvider pathProvider
		, ISystemFingerprintProvider fingerprintProvider
		, OfflineLicenseValidatorConfig config )
	{
		// Production wiring reads the file directly, without CachedFileLicenseStore.
		FileLicenseStore store = new FileLicenseStore( pathProvider );
		ActivationVerifier verifier = new ActivationVerifier(
			new LicenseSystemInfoGenerator( fingerprintProvider ), new EncryptionWrapper() );

		return new OfflineLicenseValidator( store, verifier, config );
	}

	public LicenseSnapshot Validate()
	{
		// Read first: an unreadable file (share-locked while another process writes it) must not look
		// like a malformed or expired one.
		string json;

		// Any store exception becomes Unreadable; a null result means no file.
		try
		{
			json = _licenseStore.Load();
		}
		catch ( Exception ex )
		{
			_Logger.Error( "Could not read the stored licence.", ex );
			return LicenseSnapshot.Unreadable( ex.Message );
		}

		if ( json is null )
			return LicenseSnapshot.Missing;

		// HasSignedFields is checked before any field is used, so Validate(activation) can assume
		// them present.
		LicenseActivation activation = LicenseActivation.FromJson( json );

		// CLIENT CHANGE deviation from backend adaptor: structural parse failure is its own status here.
		if ( activation is null || !activation.HasSignedFields )
			return new LicenseSnapshot { Status = LicenseStatus.Malformed, StoredText = json };

		// StoredText is only kept on the file path; Validate(activation) leaves it null.
		LicenseSnapshot snapshot = Validate( activation ) with { StoredText = json };

		return snapshot;
	}

	LicenseSnapshot IOfflineLicenseValidator.Validate( LicenseActivation activation )
	{
		return Validate( activation );
	}

	internal LicenseSnapshot Validate( LicenseActivation activation )
	{
		// Checked first so a foreign product never reaches signature or date checks.
		if ( !_config.IsValidProduct( activation.ProductName ) )
		{
			return new LicenseSnapshot
			{
				Status = LicenseStatus.WrongProduct,
				Product = activation.ProductName,
				Activation = activation,
			};
		}

		// The "as DateTime?" yields null when the stored value is not a DateTime.
		DateTime? expires = activation.ExpiresOnOrNull as DateTime?;
		DateTime? activatedOn = activation.ActivatedOnOrNull as DateTime?;

		// verified once so the status and SignatureVerified agree.
		bool signatureOk = _activationVerifier.VerifyActivationSignature( activation );

		LicenseSnapshot snapshot = new LicenseSnapshot
		{
			Status = ClassifyActivationStatus( activation, expires, activatedOn, signatureOk ),
			SignatureVerified = signatureOk,
			Product = activation.ProductName,
			// Base-product lookups stay on ProductName even for trials (IsTrial comes from
			// the activation).
			Tier = _config.TierOf( activation.ProductName ),
			IsTrial = activation.LicenseIsTrial,
			CustomerName = activation.CustomerName,
			MaskedProductKey = LicenseSnapshot.MaskProductKey( activation.ProductKey ),
			LicenseType = activation.LicenseType,
			ExpiresOnUtc = expires,
			// Null for never-check and for unstamped activations; otherwise this is the end
			// of the check + grace window (ActivationVerifier.GracePeriodEndUtc).
			GracePeriodEndUtc = activation.LicenseCheckPeriod == -1 || !activatedOn.HasValue
				? null
				: ActivationVerifier.GracePeriodEndUtc( activation ),
			ActivationId = activation.LicenseActivationId,
			ActivatedOnUtc = activatedOn,
			CheckPeriodDays = activation.LicenseCheckPeriod,
			GracePeriodDays = activation.LicenseGracePeriod,
			Activation = activation,
		};

		return snapshot;
	}

	/// <summary>
	/// Precedence: expiry before signature, machine before the window.
	/// </summary>
	private LicenseStatus ClassifyActivationStatus( LicenseActivation activation, DateTime? expires, DateTime? activatedOn, bool signatureOk )
	{
		// Expiry wins even over a bad signature, so an expired licence reports Expired rather than
		// BadSignature.
		if ( expires.HasValue
			&& _activationVerifier.IsExpired( activation, DateTimeProvider.UtcNow ) )
		{
			_Logger.Debug( "Activation not current." );
			return LicenseStatus.Expired;
		}

		if ( !signatureOk )
		{
			_Logger.Debug( "Signature not valid." );
			return LicenseStatus.BadSignature;
		}

		// Reached only with a good signature, so OtherMachine implies a genuine licence from
		// elsewhere.
		if ( !_activationVerifier.VerifySystemId( activation.LicenseSystemId ) )
		{
			_Logger.Debug( "System id not valid." );
			return LicenseStatus.OtherMachine;
		}

		// Missing expiry, or a missing activation date when a check window applies, is reported as
		// BadSignature.
		if ( !expires.HasValue || ( !activatedOn.HasValue && activation.LicenseCheckPeriod != -1 ) )
		{
			// Logs why, so unreadable dates can be told apart from a bad signature.
			_Logger.Debug( "Activation dates not readable." );

			return LicenseStatus.BadSignature;
		}

		// Needs both dates, which the previous step guarantees unless the check period is -1.
		if ( !_activationVerifier.IsValidWithGracePeriod( activation, DateTimeProvider.UtcNow ) )
		{
			_Logger.Debug( "Activation not within grace period." );
			return LicenseStatus.Lapsed;
		}

		return LicenseStatus.Valid;
	}
}
