/*
 * Validator settings whose defaults reject every product string and set a three-day near-expiry
 * validation window until callers replace them.
 */
using System;

namespace Lornetec.Licensing.Desktop
{
    public class LicenseValidatorConfig
    {
        public LicenseValidatorConfig()
        {
            this.IsValidProduct = (s) => false;
            this.NearExpiryValidateWindowDays = 3;
        }

        public Func<string, bool> IsValidProduct { get; set; }
        public int NearExpiryValidateWindowDays { get; set; }
    }
}
