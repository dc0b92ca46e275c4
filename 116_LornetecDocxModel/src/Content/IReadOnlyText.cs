/*
 * Styled run content whose text is exposed as one string Value.
 */
using Lornetec.Docx.Model.Content.Custom;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyText : IReadOnlyStyledRunContent
    {
        string Value { get; }
    }
}
