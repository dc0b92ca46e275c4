/*
 * Carries a StandardError under a distinct type so network-share failures can be caught apart from
 * others.
 */
using Lornetec.HttpListener.CompareTool.Models;

namespace Lornetec.HttpListener.CompareTool.Exceptions
{
    public class DesktopNetworkShareException : DesktopStructuredErrorException
    {
        public DesktopNetworkShareException(StandardError standardError) : base(standardError) { }
    }
}
