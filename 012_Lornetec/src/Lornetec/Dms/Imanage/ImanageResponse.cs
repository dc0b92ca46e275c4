using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lornetec.Dms.Imanage {
	/// <summary>
	/// Outcome of an iManage call: an <see cref="ImanageSuccess"/>, an <see cref="ImanageFailure"/>
	/// or an <see cref="ImanageCancel"/> (the user backed out of a dialog).
	/// </summary>
	public interface ImanageResponse {
		bool Succeeded { get; }

		bool IsOk => Succeeded;

		bool IsFailure => this is ImanageFailure;

		string Message => (this as ImanageFailure)?.ErrorMessage ?? (this is ImanageCancel ? "cancelled" : null);

		string ErrorCode => (this as ImanageFailure)?.ErrorCode;

		Exception Exception => (this as ImanageFailure)?.Exception;

		/// <summary>iManage refused the call because the token lacks the scope it needs.</summary>
		bool InsufficientScope { get; set; }

		/// <summary>Whether iManage allows a new version (null when it did not say).</summary>
		bool? CanUploadNewVersion { get; set; }

		static ImanageResponse Success() => new ImanageSuccess();

		static ImanageResponse<T> Success<T>(T result) => new ImanageSuccess<T>(result);

		/// <summary>Same as <see cref="Success{T}"/>; the name used where a call completed with a value.</summary>
		static ImanageResponse<T> Complete<T>(T result) => new ImanageSuccess<T>(result);

		/// <summary>A failure; <paramref name="isConnectionFailure"/> marks one where iManage could not be reached.</summary>
		static ImanageFailure Failure(string errorMessage, bool isConnectionFailure = false) =>
			new ImanageFailure { ErrorMessage = errorMessage, IsConnectionFailure = isConnectionFailure };

		static ImanageFailure<T> Failure<T>(string errorMessage) => new ImanageFailure<T> { ErrorMessage = errorMessage };

		static ImanageResponse<T> Error<T>(string errorMessage, string errorCode = null, Exception exception = null) =>
			new ImanageFailure<T> { ErrorMessage = errorMessage, ErrorCode = errorCode, Exception = exception };

		/// <summary>The call worked but iManage had nothing to return.</summary>
		static ImanageResponse<T> Empty<T>() =>
			new ImanageFailure<T> { ErrorMessage = "iManage returned no value", Kind = ImanageFailureKind.EmptyResponse };

		static ImanageResponse Cancel() => new ImanageCancel();

		static ImanageResponse<T> Cancel<T>() => new ImanageCancel<T>();

		/// <summary>Escapes one path segment of a REST url.</summary>
		static string Encode(string segment) => Uri.EscapeDataString(segment ?? string.Empty);

		/// <summary>
		/// A success status is parsed into the value; any other status becomes a failure holding the
		/// status and the body.
		/// </summary>
		static async Task<ImanageResponse<T>> FromResponseMessageAsync<T>(HttpResponseMessage message, Func<string, Task<T>> parse) {
			string body = message.Content is null ? string.Empty : await message.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (!message.IsSuccessStatusCode) {
				return new ImanageFailure<T> {
					ErrorMessage = $"HTTP {(int)message.StatusCode}: {body}",
					HttpStatus = (int)message.StatusCode
				};
			}

			T value = await parse(body).ConfigureAwait(false);
			return value is null
				? new ImanageFailure<T> { ErrorMessage = "iManage returned no value", HttpStatus = (int)message.StatusCode, Kind = ImanageFailureKind.EmptyResponse }
				: new ImanageSuccess<T>(value);
		}
	}

	public partial interface ImanageResponse<T> : ImanageResponse {
		/// <summary>The value of a success; default otherwise.</summary>
		T Value => this is ImanageSuccess<T> success ? success.Result : default;
	}

	public enum ImanageFailureKind {
		Unknown,
		Http,
		EmptyResponse,
		NonJson
	}

	public class ImanageSuccess : ImanageResponse {
		public bool Succeeded => true;

		public bool InsufficientScope { get; set; }

		public bool? CanUploadNewVersion { get; set; }
	}

	public class ImanageSuccess<T> : ImanageSuccess, ImanageResponse<T> {
		public ImanageSuccess(T result) {
			Result = result;
		}

		public T Result { get; }
	}

	public class ImanageFailure : ImanageResponse {
		public bool Succeeded => false;

		public bool InsufficientScope { get; set; }

		public bool? CanUploadNewVersion { get; set; }

		public string ErrorMessage { get; set; }

		/// <summary>iManage's own error code from the body, when it sent one.</summary>
		public string ErrorCode { get; set; }

		public int? HttpStatus { get; set; }

		/// <summary>Name of the call that failed.</summary>
		public string Operation { get; set; }

		public Exception Exception { get; set; }

		public ImanageFailureKind Kind { get; set; }

		/// <summary>iManage could not be reached (timeout or connection failure).</summary>
		public bool IsConnectionFailure { get; set; }

		/// <summary>The same failure, typed for another result.</summary>
		public ImanageFailure<T> As<T>() => new ImanageFailure<T> {
			ErrorMessage = ErrorMessage,
			ErrorCode = ErrorCode,
			HttpStatus = HttpStatus,
			Operation = Operation,
			Exception = Exception,
			Kind = Kind,
			IsConnectionFailure = IsConnectionFailure,
			InsufficientScope = InsufficientScope
		};

		public override string ToString() => ErrorMessage;
	}

	public class ImanageFailure<T> : ImanageFailure, ImanageResponse<T> {
	}

	public class ImanageCancel : ImanageResponse {
		public bool Succeeded => false;

		public bool InsufficientScope { get; set; }

		public bool? CanUploadNewVersion { get; set; }
	}

	public class ImanageCancel<T> : ImanageCancel, ImanageResponse<T> {
	}
}
