using Microsoft.InformationProtection;

namespace Lornetec.Office.Mip
{
    /// <summary>
    /// A consent delegate that agrees to everything.
    /// </summary>
    internal sealed class AcceptAllConsentDelegate : IConsentDelegate
    {
        /// <summary>
        /// Every URL MIP asks about is accepted without prompting. Any sign-in consent is handled
        /// by the coordinator, not here.
        /// </summary>
        public Consent GetUserConsent(string url)
        {
            return Consent.Accept;
        }
    }
}
