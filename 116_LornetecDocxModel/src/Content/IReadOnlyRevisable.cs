/*
 * Read-only content that reports the Revision attached to it.
 */
namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyRevisable : IReadOnlyDocxContent
    {
        Revision Revision { get; }
    }
}
