/*
 * Read-only styled run content exposing a numbering label as a string.
 */
namespace Lornetec.Docx.Model.Content.Custom
{
    public interface IReadOnlyRedlineNumbering : IReadOnlyStyledRunContent
    {
        string Value { get; }
    }
}
