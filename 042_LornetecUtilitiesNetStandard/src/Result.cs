/*
 * Models an operation's outcome as one of three nested sealed cases (a value, a failure carrying
 * an enum reason with message, optional input and exception, or a cancellation with no data),
 * created through the static Ok, Fail and Cancelled factories and read through the flags or
 * pattern matching.
 */
using System;

namespace Lornetec.Utilities.NetStandard {
	public static class Result {
		public static Result<T, TReason>.Success Ok<T, TReason>(T value)
			where TReason : struct, Enum => new(value);

		public static Result<T, TReason>.Failure Fail<T, TReason>(TReason reason, string message,
			string? input = null, Exception? cause = null)
			where TReason : struct, Enum => new(reason, message, input, cause);

		public static Result<T, TReason>.CancelledResult Cancelled<T, TReason>()
			where TReason : struct, Enum => new();
	}

	public abstract record Result<T, TReason>
		where TReason : struct, Enum {

		/// <summary>
		/// Each flag is a runtime type test on the case, not stored state.
		/// </summary>
		public bool Succeeded => this is Success;
		public bool Cancelled => this is CancelledResult;
		public bool Failed => this is Failure;

		/// <summary>
		/// Returns the value if <see cref="Succeeded"/> is <c>true</c>, otherwise returns the default value for the type <typeparamref name="T"/>.
		/// </summary>
		public T? ValueOrDefault => this is Success success ? success.Value : default;

		public sealed record Success(T Value) : Result<T, TReason> {
			/// <summary>
			/// Supports positional patterns such as Success(var v) in switch expressions.
			/// </summary>
			public void Deconstruct(out T Value) {
				Value = this.Value;
			}
		}
		public sealed record Failure(TReason Reason, string Message, string? OriginalInput = null, Exception? Cause = null) : Result<T, TReason> {
			public void Deconstruct(out TReason Reason, out string Message, out string? OriginalInput, out Exception? Cause) {
				Reason = this.Reason;
				Message = this.Message;
				OriginalInput = this.OriginalInput;
				Cause = this.Cause;
			}
		}
		public sealed record CancelledResult() : Result<T, TReason>;
	}
}
