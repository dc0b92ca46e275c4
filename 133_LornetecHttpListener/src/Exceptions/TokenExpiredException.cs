using System;
using System.Collections.Generic;

namespace Lornetec.HttpListener.Exceptions
{
    /// <summary>
    /// Exception thrown when one or more tokens have expired.
    /// Contains the list of expired token(s) to allow proper error reporting.
    /// </summary>
    public class TokenExpiredException : Exception
    {
        /// <summary>
        /// Never null after either constructor.
        /// </summary>
        private readonly List<string> expiredTokens;

        /// <summary>
        /// Gets the list of expired token(s) that triggered this exception.
        /// </summary>
        public List<string> ExpiredTokens => expiredTokens;

        /// <summary>
        /// Initializes a new instance of the TokenExpiredException class.
        /// </summary>
        /// <param name="message">The error message describing the expiration.</param>
        /// <param name="expiredTokens">List of expired token(s).</param>
        public TokenExpiredException(string message, List<string> expiredTokens)
            : base(message)
        {
            // A null list becomes empty. A non-null list is stored as given, so later changes by
            // the caller show through ExpiredTokens.
            this.expiredTokens = expiredTokens ?? new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the TokenExpiredException class with a single token.
        /// </summary>
        /// <param name="message">The error message describing the expiration.</param>
        /// <param name="expiredToken">The single expired token.</param>
        public TokenExpiredException(string message, string expiredToken)
            : base(message)
        {
            // Always exactly one entry, even when expiredToken is null.
            this.expiredTokens = new List<string> { expiredToken };
        }
    }
}
