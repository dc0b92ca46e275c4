namespace Lornetec.Docx.Model.Content;

/// <summary>
/// Styled run content that also carries a revision.
/// </summary>
public interface IStyledRevisableContent : IStyledRunContent, IRevisable
{
}
