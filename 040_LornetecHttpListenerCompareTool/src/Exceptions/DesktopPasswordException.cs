/*
 * Carries a StandardError under a distinct type so password-related failures can be caught on
 * their own.
 */
using Lornetec.HttpListener.CompareTool.Models;

namespace Lornetec.HttpListener.CompareTool.Exceptions
{
    public class DesktopPasswordException : DesktopStructuredErrorException
    {
        public DesktopPasswordException(StandardError standardError) : base(standardError) { }
    }
}
