/*
 * Decides whether a stored Activation may be trusted on this machine right now. ValidateActivation
 * runs four checks in order and stops at the first failure: the signature over the activation
 * fields, the system id against this machine's, the expiry date, and the check-and-grace window.
 * The date checks read DateTimeProvider.UtcNow. IsAfterGracePeriod separately reports whether an
 * activation sits past its grace window but not past expiry.
 */
using System;
using System.Text;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.Licensing.v2
{
    public class ActivationService : IActivationService
    {
        private readonly ILog _logger;
        private readonly ILicenseSystemInfoGenerator _licenseSystemInfoGenerator;
        private readonly IEncryptionWrapper _encryptionWrapper;

        public ActivationService(ILicenseSystemInfoGenerator licenseSystemInfoGenerator, IEncryptionWrapper encryptionWrapper)
        {
            _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            
            _licenseSystemInfoGenerator = licenseSystemInfoGenerator;
            _encryptionWrapper = encryptionWrapper;
        }

        /// <summary>
        /// A check period of -1 marks an offline activation, which is always valid. Otherwise the
        /// window ends at ActivatedOn plus the check period plus the grace period, in days; for
        /// example, check period 30 and grace 7 stay valid through day 37 after activation,
        /// inclusive. A negative grace period yields false.
        /// </summary>
        public bool IsValidWithGracePeriod(Activation activation, DateTime utcNow)
        {
            bool status = false;

            // Offline activation
            if (activation.LicenseCheckPeriod == -1)
            {
                status = true;
                _logger.Debug("VALID! This is an offline activation.");

                return status;
            }

            if (activation.LicenseCheckPeriod != -1 && activation.LicenseGracePeriod >= 0)
            {
                var activatedOn = activation.ActivatedOn.ToUniversalTime();
                var nextCheckOn = activatedOn.AddDays(activation.LicenseCheckPeriod);
                var endOfGrace = nextCheckOn.AddDays(activation.LicenseGracePeriod);
                if (endOfGrace >= utcNow)
                {
                    status = true;
                }
                _logger.Debug($"Valid? With {nameof(endOfGrace)} of [{endOfGrace}], and grace period started [{status}].");
            }

            return status;
        }

        public bool VerifyActivationSignature(Activation activation)
        {
            var status = false;
            try
            {
                // The fields are joined with a NUL separator and encoded as UTF-8. Their order and
                // text form must match the signed data, so reordering or reformatting any of them
                // makes every existing signature fail.
                var blob = LicenseUtils.GetSigningBlob(new string[] { 
                    activation.Version.ToString(),
                    activation.Description,
                    activation.ProductName,
                    activation.ProductKey, 
                    activation.CustomerName, 
                    activation.LicenseType,
                    activation.LicenseIsTrial.ToString(),
                    activation.LicenseActivatedOn,
                    activation.LicenseCheckPeriod.ToString(),
                    activation.LicenseGracePeriod.ToString(),
                    activation.LicenseExpiresOn,
                    activation.LicenseSystemVendor,
                    activation.LicenseSystemId, 
                    activation.LicenseActivationId, 
                }, Encoding.UTF8);
                
                status = _encryptionWrapper.Verify(blob, activation.LicenseActivationSig);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return status;
        }

        public bool VerifySystemId(string responseSystemId)
        {
            // Only the response value is upper-cased; a null argument throws.
            return _licenseSystemInfoGenerator.GetSystemId() == responseSystemId.ToUpper();
        }

        public bool ValidateActivation(Activation activation)
        {
            if (!VerifyActivationSignature(activation))
            {
                _logger.Debug("Activation signature was not valid.");
                return false;
            }

            if (!VerifySystemId(activation.LicenseSystemId))
            {
                _logger.Debug("System id mismatch.");
                return false;
            }

            if (!LicenseUtils.IsActive(DateTimeProvider.UtcNow, activation.ExpiresOn))
            {
                _logger.Debug("License was deemed to be not active.");
                return false;
            }

            if (!IsValidWithGracePeriod(activation, DateTimeProvider.UtcNow))
            {
                _logger.Debug("Grace period has expired.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the check period is not -1, the grace period is non-negative, and utcNow
        /// is after the end of grace but no later than ExpiresOn; a null activation gives false.
        /// </summary>
        public bool IsAfterGracePeriod(Activation activation, DateTime utcNow)
        {
            if (activation != null && activation.LicenseCheckPeriod != -1 && activation.LicenseGracePeriod >= 0)
            {
                var activatedOn = activation.ActivatedOn.ToUniversalTime();
                var nextCheckOn = activatedOn.AddDays(activation.LicenseCheckPeriod);
                var endOfGrace = nextCheckOn.AddDays(activation.LicenseGracePeriod);
                if (utcNow > endOfGrace && utcNow <= activation.ExpiresOn)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
