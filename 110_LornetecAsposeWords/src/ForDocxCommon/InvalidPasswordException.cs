// Belongs to 022 (Lornetec.Docx.Common), where callers look for it (071, 105, 110, 126, 028): kept here
// only until it is moved there; declared nowhere in the repository.
using System;

namespace Lornetec.Docx.Common
{
    /// <summary>
    /// A document could not be opened because the password given was missing or wrong.
    /// </summary>
    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message)
        {
        }

        public InvalidPasswordException(Exception innerException) : base("Invalid password.", innerException)
        {
        }
    }
}
