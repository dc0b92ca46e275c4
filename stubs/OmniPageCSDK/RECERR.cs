// Stand-in for the OmniPage CSDK's OmniPageCSDK.ArgTypes.RECERR (not served): only the values the
// stand-in reports.

namespace OmniPageCSDK.ArgTypes
{
    public enum RECERR
    {
        REC_OK = 0,
        API_INIT_ERR,
        API_LICENSE_ERR,
        API_NOT_INITIALIZED_ERR,
    }
}
