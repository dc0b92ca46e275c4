using Lornetec.Docx.Model.Content.Custom;

namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// <para>
    ///  Math text means the math content should be treated like Word text.
    /// </para>
    /// <para>
    ///  This is different from when the math zone does contain the actual <m:t/> element.
    /// </para>
    /// </summary>
    public interface IReadOnlyMathText : IReadOnlyStyledMathRunContent
    {
        /// <summary>
        /// Text treated as ordinary Word text, not as an m:t element.
        /// </summary>
        string Value { get; }
    }
}
