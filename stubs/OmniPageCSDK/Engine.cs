// Stand-in for the OmniPage CSDK's OmniPageCSDK.Objects.Engine (not served): only the members the
// parts call. Results are reported through RECERR, as the engine does.
using OmniPageCSDK.ArgTypes;

namespace OmniPageCSDK.Objects
{
    public static class Engine
    {
        private static readonly object s_lock = new object();
        private static bool s_licenseGiven;

        /// <summary>Result of the last call.</summary>
        public static RECERR RECERR { get; private set; } = RECERR.API_NOT_INITIALIZED_ERR;

        internal static bool IsInitialized => RECERR == RECERR.REC_OK;

        /// <summary>
        /// Takes the licence file and OEM code; a missing file or an empty code is refused.
        /// </summary>
        public static void SetLicenseKey(string licenseFile, string oemCode)
        {
            lock (s_lock)
            {
                s_licenseGiven = !string.IsNullOrWhiteSpace(oemCode) && File.Exists(licenseFile);
                RECERR = s_licenseGiven ? RECERR.REC_OK : RECERR.API_LICENSE_ERR;
            }
        }

        public static void Init(string company, string product, bool integrated, string dataPath)
        {
            lock (s_lock)
            {
                RECERR = !s_licenseGiven
                    ? RECERR.API_LICENSE_ERR
                    : Directory.Exists(dataPath) ? RECERR.REC_OK : RECERR.API_INIT_ERR;
            }
        }
    }
}
