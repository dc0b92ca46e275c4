using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.Model.Runners
{
    /// <summary>
    /// One header part of the document.
    /// </summary>
    public interface IReadOnlyHeaderPart
    {
        /// <summary>
        /// Document sub tree containing content that spans over a single page toward the top margin.
        /// </summary>
        IReadOnlyHeader Root {get;}
    }
}
