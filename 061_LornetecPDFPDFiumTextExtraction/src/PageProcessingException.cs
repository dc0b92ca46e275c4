/*
 * Exception that wraps a failure with a zero-based page index and an optional document side, and
 * reports a one-based page number in its text.
 */
#nullable enable
using System;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    /// <summary>
    /// Used to provide additional context when exceptions occur while processing / comparing a page.
    /// </summary>
    public class PageProcessingException : Exception
    {
        public readonly int PageIndex;
        public readonly Side? Side;
        public readonly Exception InnerException;

        /// <summary>
        /// A null side gives an empty label; any non-null side other than Left reads as "right".
        /// </summary>
        public string SideLabel => Side == null ? string.Empty : Side == Lornetec.Utilities.NetStandard.Side.Left ? "left" : "right";

        public PageProcessingException(int pageIndex, Side? side, Exception innerException)
            : base(null, innerException)
        {
            PageIndex = pageIndex;
            Side = side;
            InnerException = innerException;
        }
        
        public override string ToString()
        {
            return $"{PageProcessingExceptionMessage}{Environment.NewLine}{InnerException}";
        }

        /// <summary>
        /// No message is passed to the base constructor, so base.Message is the runtime's default
        /// text, followed by the page context, the inner exception's type name and its full text.
        /// </summary>
        public override string Message => $"{base.Message}{Environment.NewLine}{PageProcessingExceptionMessage}: {InnerException.GetType().Name}: {InnerException}";

        /// <summary>
        /// Wraps the exception with page info.
        /// </summary>
        private string PageProcessingExceptionMessage => $"Exception occured when processing page {PageIndex + 1} of {SideLabel} document";
    }
}
