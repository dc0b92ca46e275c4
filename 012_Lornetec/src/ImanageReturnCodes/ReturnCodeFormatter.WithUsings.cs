/*
 * Formats an integer return code as text, read as an HTTP status from 200 upward and as a login
 * status below that.
 */
using System.Net;
using iManage.IWInterfaces;

namespace ImanageReturnCodes
{
	internal static class ReturnCodeFormatter
	{
		internal static string FormatReturnCode(int code)
		{
			if (code >= 200)
			{
				return $"Return code: {(System.Net.HttpStatusCode)code}";
			}

			return $"Return code: {(iManage.IWInterfaces.IWEnumLoginStatusCode)code}";
		}
	}
}
