using System;

namespace Lornetec.Dms.SharePoint.Common
{
	/// <summary>
	/// Closed set of outcomes: exactly one of Succeeded, Cancelled or Failed is true, since every
	/// instance is one of the three nested sealed records.
	/// </summary>
	public abstract record Result<T, TReason>
		where TReason : struct, Enum
	{
		public bool Succeeded => this is Success;
		public bool Cancelled => this is CancelledResult;
		public bool Failed => this is Failure;

		// These don't have much of a purpose, but they're useful if we (as the consumer) 
		// don't really care if the operation failed or succeeded, and just want a value of 
		// some kind when they didn't fail.
		public T ValueOrDefault => this is Success s ? s.Value : default;


		/// <summary>
		/// A success may carry a null or default Value, so Succeeded, not Value, tells whether the
		/// operation worked.
		/// </summary>
		public sealed record Success(T Value) : Result<T, TReason>
		{
			public T Value { get; init; } = Value;
		}

		/// <summary>
		/// OriginalInput and Cause are optional and stay null unless given.
		/// </summary>
		public sealed record Failure(TReason Reason, string Message, string OriginalInput = null, Exception Cause = null)
			: Result<T, TReason>
		{
			//Technically, this is redundant, but we make it explicit for documentation purposes.
			public TReason Reason { get; init; } = Reason;

			public string Message { get; init; } = Message;
			public string OriginalInput { get; init; } = OriginalInput;
			public Exception Cause { get; init; } = Cause;
		}

		public sealed record CancelledResult : Result<T, TReason>
		{
		}
	}

	/// <summary>
	/// Non-generic companion so callers can write Result.Ok, Result.Fail or Result.Cancelled with
	/// explicit type arguments.
	/// </summary>
	public static class Result
	{
		public static Result<T, TReason>.Success Ok<T, TReason>(T value)
			where TReason : struct, Enum
		{
			return new Result<T, TReason>.Success(value);
		}

		public static Result<T, TReason>.Failure Fail<T, TReason>(TReason reason,
		                                                           string message,
		                                                           string input = null,
		                                                           Exception cause = null)
			where TReason : struct, Enum
		{
			return new Result<T, TReason>.Failure(reason, message, input, cause);
		}


		public static Result<T, TReason>.CancelledResult Cancelled<T, TReason>()
			where TReason : struct, Enum
		{
			return new Result<T, TReason>.CancelledResult();
		}
	}
}
