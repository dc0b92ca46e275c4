using System;

namespace Lornetec.Html.Compare
{
    /// <summary>
    /// An exception thrown when there are issues comparing with a specific selection.
    /// </summary>
    public sealed class HtmlSelectionCompareException(HtmlSelectionCompareErrorCode errorCode, string? message)
        : Exception(message)
    {
        /// <summary>
        /// Gets the provided error code.
        /// </summary>
        public HtmlSelectionCompareErrorCode ErrorCode { get; } = errorCode;
    }
}
