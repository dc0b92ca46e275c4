namespace Lornetec.Html.Model.Elements;

/// <summary>
/// Inline content compared as one whole, such as an image or a superscript.
/// </summary>
public interface IIndivisibleRunContent : IRunContent, IMoveable
{
}
