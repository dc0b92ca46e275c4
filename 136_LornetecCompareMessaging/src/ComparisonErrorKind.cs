using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareMessaging
{
	/// <summary>
	/// Serialized by member name, so renaming a member changes the JSON and breaks existing
	/// readers. Left and right variants come in pairs.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ComparisonErrorKind
	{
		/// <summary>
		/// The compare worker encountered an error it doesn't know.
		/// </summary>
		UnknownError,

		/// <summary>
		/// The left URL is invalid.
		/// </summary>
		InvalidLeftURL,

		/// <summary>
		/// The right URL is invalid.
		/// </summary>
		InvalidRightURL,

		/// <summary>
		/// The compare worker could not download the left file from the URL.
		/// </summary>
		UnableToDownloadLeftFileFromURL,

		/// <summary>
		/// The compare worker could not download the right file from the URL.
		/// </summary>
		UnableToDownloadRightFileFromURL,

		/// <summary>
		/// The left file was too large.
		/// </summary>
		LeftFileTooLarge,

		/// <summary>
		/// The right file was too large.
		/// </summary>
		RightFileTooLarge,

		/// <summary>
		/// The compare worker could not read the left file.
		/// </summary>
		UnableToReadLeftFile,

		/// <summary>
		/// The compare worker could not read the right file.
		/// </summary>
		UnableToReadRightFile,

		/// <summary>
		/// The left file had too many pages.
		/// </summary>
		LeftFileTooLong,

		/// <summary>
		/// The right file had too many pages.
		/// </summary>
		RightFileTooLong,

		/// <summary>
		/// The compare worker did not finish within the time limit.
		/// </summary>
		ComparisonTimedOut,

		/// <summary>
		/// The job reached the retry limit.
		/// </summary>
		RetriesExceeded,

		/// <summary>
		/// The left file was password-protected.
		/// </summary>
		LeftFileWrongPass,

		/// <summary>
		/// The right file was password-protected.
		/// </summary>
		RightFileWrongPass,
	}
}
