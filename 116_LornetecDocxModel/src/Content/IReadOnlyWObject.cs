/*
 * Styled run content whose object kind is given by WObjectType.
 */
using Lornetec.Docx.Model.Content.Custom;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyWObject : IReadOnlyStyledRunContent
    {
        WObjectType Type { get; }
    }
}
