namespace Lornetec.Html.Model.Elements;

/// <summary>
/// Inline content of a paragraph: text, or an inline element around or beside text. Run content
/// carries its own change state.
/// </summary>
public interface IRunContent : IRevisable
{
}
