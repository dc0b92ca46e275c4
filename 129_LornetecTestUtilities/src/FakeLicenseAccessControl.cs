using System;
using Lornetec.ThirdParty.License;
using Lornetec.Ioc;

namespace Lornetec.TestUtilities
{
    public class FakeThirdPartyLicenseAccessControl : IThirdPartyLicenseAccessControl
    {
        public bool ApryseAllowed { get; set; } = true;

        public Exception? CheckFailure { get; set; }

        public int ApryseChecks { get; private set; }

        public bool CanUseAsposeCellsLicense() => true;

        public bool CanUseAsposeWordsLicense() => true;

        public bool CanUseAsposeSlidesLicense() => true;

        /// <summary>
        /// The count rises before CheckFailure is thrown, so calls that fail are counted too.
        /// </summary>
        public bool CanUseApryseLicense()
        {
            this.ApryseChecks += 1;

            if (this.CheckFailure is not null)
            {
                throw this.CheckFailure;
            }

            return this.ApryseAllowed;
        }

        public bool CanUseTungstenLicense() => true;
    }

    public class FakeLicenseAccessControlModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<IThirdPartyLicenseAccessControl, FakeThirdPartyLicenseAccessControl>();
        }
    }
}
