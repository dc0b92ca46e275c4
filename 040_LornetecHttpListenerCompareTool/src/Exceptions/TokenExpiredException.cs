/*
 * Names the tokens that expired. ExpiredTokens is never null, because a null list is replaced by
 * an empty one.
 */
using System.Collections.Generic;

namespace Lornetec.HttpListener.CompareTool.Exceptions
{
    /// <summary>
    /// Exception thrown when a token has expired and cannot be refreshed
    /// </summary>
    public class TokenExpiredException : System.Exception
    {
        private readonly List<string> expiredTokens;
        
        public List<string> ExpiredTokens => expiredTokens;
        
        public TokenExpiredException(string message, List<string> expiredTokens) : base(message)
        {
            // The caller's list is kept by reference, so later changes to it show through
            // ExpiredTokens.
            this.expiredTokens = expiredTokens ?? new List<string>();
        }
        
        public TokenExpiredException(string message, string expiredToken) : base(message)
        {
            // A null token still yields a one-element list holding null.
            expiredTokens = new List<string> { expiredToken };
        }
    }
}
