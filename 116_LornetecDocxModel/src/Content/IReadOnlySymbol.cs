/*
 * Styled run content holding one character together with its font name.
 */
namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlySymbol : IReadOnlyStyledRunContent
    {
        char Character { get; }
        string Font { get; }
    }
}
