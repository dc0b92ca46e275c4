/*
 * Turns a numeric code into text, reading values of 200 and above as HTTP statuses and lower
 * values as iManage login status codes.
 */
namespace ImanageReturnCodes
{
    internal static class ReturnCodeFormatter
    {
        internal static string FormatReturnCode(int returnCode)
        {
            if (returnCode >= 200)
            {
                return $"Return code: {(System.Net.HttpStatusCode) returnCode}";
            }
            else
            {
                return $"Return code: {(iManage.IWInterfaces.IWEnumLoginStatusCode) returnCode}";
            }
        }
    }
}
