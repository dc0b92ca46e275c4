/*
 * Read-only content container whose picture kind is given by PictType.
 */
namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyPict : IReadOnlyDocxContentContainer
    {
        PictType Type { get; }
    }
}
