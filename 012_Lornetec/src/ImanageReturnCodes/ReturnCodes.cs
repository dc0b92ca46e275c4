/*
 * Turns a numeric code into text: 200 and above as an HTTP status, lower values as a login status.
 */
namespace ImanageReturnCodes;

using System.Net;

using iManage.IWInterfaces;

internal static class ReturnCodes
{
    internal static string GetReturnCodeMessage(int d) =>
        d >= 200
            ? $"Return code: {(HttpStatusCode)d}"
            : $"Return code: {(IWEnumLoginStatusCode)d}";
}
