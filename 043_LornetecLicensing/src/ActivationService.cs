/*
 * Decides whether a stored Activation may still be used. ValidateActivation runs four checks in
 * order and stops at the first one that fails: the RSA signature over the activation's fields, the
 * system id against this machine's id, expiry against the current UTC time, and the check period
 * plus grace. The other time methods take utcNow from the caller. A LicenseCheckPeriod of -1 turns
 * off every check that depends on the check period. Signature checking goes through the injected
 * IEncryptionWrapper and the machine id comes from the injected ILicenseSystemInfoGenerator.
 */
using System;
using System.Globalization;
using System.Text;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.Licensing
{
	public class ActivationService : IActivationService
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ActivationService));

		private readonly IEncryptionWrapper encryptionWrapper;
		private readonly ILicenseSystemInfoGenerator licenseSystemInfoGenerator;

		public ActivationService(ILicenseSystemInfoGenerator licenseSystemInfoGenerator, IEncryptionWrapper encryptionWrapper)
		{
			this.licenseSystemInfoGenerator = licenseSystemInfoGenerator;
			this.encryptionWrapper = encryptionWrapper;
		}

		/// <summary>
		/// Usable up to and including the check due date plus grace. With check period 30 and grace
		/// 7 this returns true until 37 days after activation and false right after that.
		/// </summary>
		public bool IsValidWithGracePeriod(Activation activation, DateTime utcNow)
		{
			bool isActiveOrInGracePeriod = false;
			if (activation.LicenseCheckPeriod == -1)
			{
				Log.Debug("Skip grace period.");
				return true;
			}

			if (activation.LicenseCheckPeriod != -1)
			{
				DateTime periodWithGrace = ActivationCheckDueDate(activation).AddDays(LicenseGracePeriod(activation));
				if (periodWithGrace >= utcNow)
				{
					isActiveOrInGracePeriod = true;
				}
				Log.Debug($"Valid with grace period for {periodWithGrace} was {isActiveOrInGracePeriod}.");
			}

			return isActiveOrInGracePeriod;
		}

		/// <summary>
		/// ActivatedOn is converted to UTC before the check period is added, so a local-kind value
		/// is shifted by the machine's offset.
		/// </summary>
		private static DateTime ActivationCheckDueDate(Activation activation)
		{
			DateTime dateTime = activation.ActivatedOn;
			dateTime = dateTime.ToUniversalTime();
			return dateTime.AddDays(activation.LicenseCheckPeriod);
		}

		/// <summary>
		/// A negative grace counts as zero (for example -5 gives 0), so grace can never move the
		/// limit before the due date.
		/// </summary>
		private static int LicenseGracePeriod(Activation activation)
		{
			return Math.Max(activation.LicenseGracePeriod, 0);
		}

		public bool IsPastCheckPeriod(Activation activation, DateTime utcNow)
		{
			if (activation.LicenseCheckPeriod == -1)
			{
				return false;
			}

			// True strictly after the due date, with no grace added.
			return utcNow > ActivationCheckDueDate(activation);
		}

		public bool IsExpired(Activation activation, DateTime utcNow)
		{
			// IsActive needs utcNow to be strictly earlier, so an activation counts as expired
			// from ExpiresOn itself onward.
			return !LicenseUtils.IsActive(utcNow, activation.ExpiresOn);
		}

		public bool IsAfterGracePeriod(Activation activation, DateTime utcNow)
		{
			// True only in the window after the due date plus grace, up to and including
			// ExpiresOn. A null activation gives false.
			if (activation != null && activation.LicenseCheckPeriod != -1)
			{
				DateTime dateTime = ActivationCheckDueDate(activation).AddDays(LicenseGracePeriod(activation));
				if (utcNow > dateTime && utcNow <= activation.ExpiresOn)
				{
					return true;
				}
			}
			return false;
		}

		public bool VerifyActivationSignature(Activation activation)
		{
			bool result = false;
			try
			{
				// The fields are joined with a NUL character and encoded as UTF-8 in this fixed
				// order. The order and text must match what was signed, or verification fails.
				byte[] bytes = LicenseUtils.GetSigningBlob(
					new[]
					{
						activation.Version.ToString(CultureInfo.InvariantCulture),
						activation.Description,
						activation.ProductName,
						activation.ProductKey,
						activation.CustomerName,
						activation.LicenseType, 
						activation.LicenseIsTrial.ToString(),
						activation.LicenseActivatedOn,
						activation.LicenseCheckPeriod.ToString(CultureInfo.InvariantCulture),
						activation.LicenseGracePeriod.ToString(CultureInfo.InvariantCulture),
						activation.LicenseExpiresOn,
						"{}",
						activation.LicenseSystemId,
						activation.LicenseActivationId
					},
					Encoding.UTF8,
					"\0");
				string sig = activation.LicenseActivationSig;
				result = encryptionWrapper.Verify(bytes, sig);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			return result;
		}

		public bool VerifySystemId(string responseSystemId)
		{
			// The comparison ignores case. A null id gives false.
			return licenseSystemInfoGenerator.GetSystemId().ToUpperInvariant()
				.Equals(responseSystemId, StringComparison.OrdinalIgnoreCase);
		}

		public bool ValidateActivation(Activation activation)
		{
			if (!VerifyActivationSignature(activation))
			{
				Log.Debug("Signature not valid.");
				return false;
			}

			if (!VerifySystemId(activation.LicenseSystemId))
			{
				Log.Debug("System id not valid.");
				return false;
			}

			if (!LicenseUtils.IsActive(DateTimeProvider.UtcNow, activation.ExpiresOn))
			{
				Log.Debug("Activation not current.");
				return false;
			}

			if (!IsValidWithGracePeriod(activation, DateTimeProvider.UtcNow))
			{
				Log.Debug("Activation not within grace period.");
				return false;
			}

			return true;
		}
	}
}
