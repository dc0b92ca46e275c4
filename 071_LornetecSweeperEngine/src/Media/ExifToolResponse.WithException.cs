/*
 * Holds an ExifTool run's outcome as a success flag, optional result and cleaned warnings, plus an
 * exception type for ExifTool failures.
 */
using System;
namespace Lornetec.Sweeper.Engine.Media;

public readonly struct ExifToolResponse
{

	readonly bool m_isSuccess;
	readonly string? m_result;
	readonly string m_warnings;

	public ExifToolResponse(bool isSuccess, string? result, string warnings = "")
	{
		m_isSuccess = isSuccess;
		m_result = result;
		// Strips the one-file status text and trims, so that text alone leaves Warnings empty.
		m_warnings = warnings
			.Replace("1 image files updated", "")
			.Trim();
	}

	public bool IsSuccess => m_isSuccess;
	public string? Result => m_result;
	public string Warnings => m_warnings;

	public static implicit operator bool(ExifToolResponse r) => r.IsSuccess;
}

[Serializable]
public class ExifToolException : Exception
{
	public ExifToolException(string message) : base(message)
	{
	}
}
