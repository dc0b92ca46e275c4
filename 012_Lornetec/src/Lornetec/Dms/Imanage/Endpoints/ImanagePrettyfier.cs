using ImanageReturnCodes;

namespace Lornetec.Dms.Imanage.Endpoints
{
    internal static class ImanagePrettyfier
    {
        /// <summary>
        /// Same text as the return-code formatter: HTTP status names from 200 up, login status names
        /// below.
        /// </summary>
        public static string FormatReturnCode(int returnCode) => ReturnCodeFormatter.FormatReturnCode(returnCode);
    }
}
