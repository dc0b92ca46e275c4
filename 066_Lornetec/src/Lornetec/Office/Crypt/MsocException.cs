/*
 * Exception that pairs a failing msoc result code with the native error message.
 */
using System;

namespace Lornetec.Office.Crypt;

public class MsocException : Exception
{
	private readonly MsocErrorCode errorCode;

	public MsocErrorCode ErrorCode => errorCode;

	internal MsocException(MsocErrorCode errorCode, string message)
		: base(message)
	{
		this.errorCode = errorCode;
	}
}
