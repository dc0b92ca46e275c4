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
