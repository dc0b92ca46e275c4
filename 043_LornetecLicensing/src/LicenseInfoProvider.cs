using System;

namespace Lornetec.Licensing
{
    /// <summary>
    /// Supplies the licence details of the running product; the validator points it at the
    /// current activation and reverts it when the licence is removed.
    /// </summary>
    public static class LicenseInfoProvider
    {
        private static readonly Func<LicenseInfo> DefaultLogic = () => new LicenseInfo(null, false);

        private static Func<LicenseInfo> logic = DefaultLogic;

        public static void Setup(Func<LicenseInfo> licenseInfoLogic)
        {
            logic = licenseInfoLogic;
        }

        public static void RevertToDefaultLogic()
        {
            logic = DefaultLogic;
        }

        /// <summary>
        /// The activation id, and whether it came from a legacy licence file.
        /// </summary>
        public class LicenseInfo
        {
            public LicenseInfo(string activationId, bool isLegacy)
            {
                ActivationId = activationId;
                IsLegacy = isLegacy;
            }

            public string ActivationId { get; }

            public bool IsLegacy { get; }
        }
    }
}
