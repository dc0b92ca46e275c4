using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Lornetec.HttpListener.Models
{
	/// <summary>
	/// Password-specific error details
	/// </summary>
	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public class PasswordErrorDetails
	{
		/// <summary>
		/// Password-specific error code: PASSWORD_REQUIRED or INCORRECT_PASSWORD
		/// </summary>
		[JsonProperty("error_code")]
		public string ErrorCode { get; set; } = "";

		/// <summary>
		/// Whether older file requires password
		/// </summary>
		[JsonProperty("older_needs_password")]
		public bool? OlderNeedsPassword { get; set; }

		/// <summary>
		/// Whether newer file requires password
		/// </summary>
		[JsonProperty("newer_needs_password")]
		public bool? NewerNeedsPassword { get; set; }

		/// <summary>
		/// Filename of older file
		/// </summary>
		[JsonProperty("older_file_name", NullValueHandling = NullValueHandling.Ignore)]
		public string OlderFileName { get; set; }

		/// <summary>
		/// Filename of newer file
		/// </summary>
		[JsonProperty("newer_file_name", NullValueHandling = NullValueHandling.Ignore)]
		public string NewerFileName { get; set; }

		/// <summary>
		/// Server-generated token for older prompt retrieval
		/// </summary>
		[JsonProperty("older_token", NullValueHandling = NullValueHandling.Ignore)]
		public string OlderToken { get; set; }

		/// <summary>
		/// Server-generated token for newer prompt retrieval
		/// </summary>
		[JsonProperty("newer_token", NullValueHandling = NullValueHandling.Ignore)]
		public string NewerToken { get; set; }

		/// <summary>
		/// Path to older file (NOTE: May contain server-local paths - client should use tokens preferentially)
		/// </summary>
		[JsonProperty("older_path", NullValueHandling = NullValueHandling.Ignore)]
		public string OlderPath { get; set; }

		/// <summary>
		/// Path to newer file (NOTE: May contain server-local paths - client should use tokens preferentially)
		/// </summary>
		[JsonProperty("newer_path", NullValueHandling = NullValueHandling.Ignore)]
		public string NewerPath { get; set; }

		/// <summary>
		/// Helper to create PASSWORD_REQUIRED error details
		/// </summary>
		public static PasswordErrorDetails CreatePasswordRequired(
			bool olderNeedsPassword, bool newerNeedsPassword,
			string olderFileName = null, string newerFileName = null)
		{
			// Both flags are always written, even when false. File names are left out of the JSON
			// when null.
			return new PasswordErrorDetails
			{
				ErrorCode = "PASSWORD_REQUIRED",
				OlderNeedsPassword = olderNeedsPassword,
				NewerNeedsPassword = newerNeedsPassword,
				OlderFileName = olderFileName,
				NewerFileName = newerFileName
			};
		}

		/// <summary>
		/// Helper to create INCORRECT_PASSWORD error details
		/// </summary>
		public static PasswordErrorDetails CreateIncorrectPassword(
			bool olderNeedsPassword, bool newerNeedsPassword,
			string olderFileName = null, string newerFileName = null)
		{
			// Same shape as the PASSWORD_REQUIRED helper; only ErrorCode differs, so clients must
			// branch on error_code rather than on the flags.
			return new PasswordErrorDetails
			{
				ErrorCode = "INCORRECT_PASSWORD",
				OlderNeedsPassword = olderNeedsPassword,
				NewerNeedsPassword = newerNeedsPassword,
				OlderFileName = olderFileName,
				NewerFileName = newerFileName
			};
		}
	}

	/// <summary>
	/// Represents a standard error with category and message
	/// </summary>
	public class StandardError
	{
		/// <summary>
		/// Error category
		/// </summary>
		[JsonProperty("category")]
		public string Category { get; set; } = "";

		/// <summary>
		/// Error message for user display
		/// </summary>
		[JsonProperty("message")]
		public string Message { get; set; } = "";

		/// <summary>
		/// Additional error details (structured data)
		/// </summary>
		[JsonProperty("details", NullValueHandling = NullValueHandling.Ignore)]
		public object Details { get; set; }
	}

	/// <summary>
	/// Standard error response wrapper with errors array
	/// </summary>
	public class StandardErrorResponse
	{
		/// <summary>
		/// Array of errors (currently only one error is returned)
		/// </summary>
		[JsonProperty("errors")]
		public List<StandardError> Errors { get; set; } = new List<StandardError>();
	}

	/// <summary>
	/// Extension methods for creating standardized error responses
	/// </summary>
	public static class ApiControllerExtensions
	{
		/// <summary>
		/// Creates a standard error response with errors array wrapper
		/// </summary>
		public static HttpResponseMessage CreateStandardError(this ApiController controller,
			System.Net.HttpStatusCode statusCode,
			string category, string message, object details = null)
		{
			// Even a single error goes inside the errors array, so clients always parse one shape.
			var errorResponse = new StandardErrorResponse
			{
				Errors = new List<StandardError>
				{
					new StandardError
					{
						// Null category or message passed in here replaces the empty-string
						// defaults and is serialized as null. Only details is omitted when null.
						Category = category,
						Message = message,
						Details = details
					}
				}
			};

			// Needs controller.Request to be set, as it is during Web API request handling. The
			// body is serialized through the configured formatters, and the JsonProperty names
			// decide the keys.
			return controller.Request.CreateResponse(statusCode, errorResponse);
		}
	}
}
