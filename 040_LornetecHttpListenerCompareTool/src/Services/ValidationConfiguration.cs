using System;
using System.Linq;
using Lornetec.HttpListener.CompareTool.Services.V2;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// Central place to check validation limits for the comparison service.
///
/// Supported file formats and size and text length limits are provided by the desktop.
/// </summary>
public static class ValidationConfiguration
{
	/// <summary>
	/// Get supported extensions from desktop capabilities.
	/// </summary>
	public static string[] GetSupportedExtensionsFromCapabilities(string[] fileFormatCapabilities)
	{
		return fileFormatCapabilities.Select(NormalizeExtension).ToArray();
	}

	/// <summary>
	/// Check if a file extension is supported based on desktop format capabilities.
	/// </summary>
	public static bool IsExtensionSupported(string extension, string[] fileFormatCapabilities)
	{
		var normalizedExtension = NormalizeExtension(extension);
		// Both sides pass through the same normalization, so ".PDF" matches a capability of "pdf".
		// An empty or null extension matches only an empty or null capability entry.
		return fileFormatCapabilities.Any(format => NormalizeExtension(format) == normalizedExtension);
	}

	private static string NormalizeExtension(string ext)
	{
		// Null and empty both become the empty string, so callers never get null back. Only one
		// leading dot is stripped, so "..txt" becomes ".txt".
		if (string.IsNullOrEmpty(ext))
			return string.Empty;

		// Remove leading dot if present
		if (ext.StartsWith(".", StringComparison.Ordinal))
			return ext.Substring(1).ToLowerInvariant();

		return ext.ToLowerInvariant();
	}

	/// <summary>
	/// Check if a file size is valid based on desktop validation limits.
	/// </summary>
	public static bool IsFileSizeValid(long fileSizeBytes, ValidationLimits validationLimits)
	{
		if (validationLimits == null)
			throw new InvalidOperationException("Validation limits are required from desktop - cannot validate file size");

		// The limit itself counts as valid. A negative size is never rejected here.
		return fileSizeBytes <= validationLimits.MaxFileSizeBytes;
	}

	/// <summary>
	/// Check if text length is valid based on desktop validation limits.
	/// </summary>
	public static bool IsTextLengthValid(int textLength, ValidationLimits validationLimits)
	{
		if (validationLimits == null)
			throw new InvalidOperationException("Validation limits are required from desktop - cannot validate text length");

		// Both bounds are inclusive.
		return textLength >= validationLimits.MinTextLengthChars &&
		       textLength <= validationLimits.MaxTextLengthChars;
	}

	/// <summary>
	/// Get maximum file size for display purposes.
	/// </summary>
	public static string GetMaxFileSizeDisplay(ValidationLimits validationLimits)
	{
		if (validationLimits == null)
			throw new InvalidOperationException("Validation limits are required from desktop - cannot display file size limit");

		// Convert bytes to MB for display
		var maxMB = validationLimits.MaxFileSizeBytes / (1024 * 1024);
		// Integer division truncates toward zero: 15,728,640 bytes shows "15MB", 15,990,000 bytes
		// also shows "15MB", and any limit under 1,048,576 bytes shows "0MB".
		return $"{maxMB}MB";
	}
}
