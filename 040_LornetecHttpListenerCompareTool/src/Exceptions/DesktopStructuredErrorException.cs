/*
 * Abstract base that attaches a StandardError to an exception; no message reaches Exception, so
 * Message is the runtime's default text.
 */
using System;
using Lornetec.HttpListener.CompareTool.Models;

namespace Lornetec.HttpListener.CompareTool.Exceptions
{
    public abstract class DesktopStructuredErrorException : Exception
    {
        public StandardError StandardError { get; }

        protected DesktopStructuredErrorException(StandardError standardError)
        {
            StandardError = standardError;
        }
    }
}
