using System;

namespace Lornetec.Dms.Imanage.Rest
{
    /// <summary>
    /// A REST call failed: thrown by the transport (and by parsers that refuse a body) and turned
    /// into an <see cref="ImanageFailure"/> by whoever catches it.
    /// </summary>
    internal sealed class ImanageMutationException : Exception
    {
        public ImanageMutationException(string callName, ImanageFailureKind kind, string message, int? httpStatus = null, string? errorCode = null)
            : base(message)
        {
            CallName = callName;
            Kind = kind;
            HttpStatus = httpStatus;
            ErrorCode = errorCode;
        }

        public string CallName { get; }

        public ImanageFailureKind Kind { get; }

        public int? HttpStatus { get; }

        public string? ErrorCode { get; }

        public ImanageFailure<T> ToFailure<T>() => new()
        {
            ErrorMessage = Message,
            ErrorCode = ErrorCode,
            HttpStatus = HttpStatus,
            Operation = CallName,
            Kind = Kind,
            Exception = this
        };
    }
}
