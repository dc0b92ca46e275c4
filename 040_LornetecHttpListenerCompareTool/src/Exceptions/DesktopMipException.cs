/*
 * Wraps a StandardError in its own type so catch blocks can single out this category.
 */
using Lornetec.HttpListener.CompareTool.Models;

namespace Lornetec.HttpListener.CompareTool.Exceptions
{
    public class DesktopMipException : DesktopStructuredErrorException
    {
        public DesktopMipException(StandardError standardError) : base(standardError) { }
    }
}
