namespace Lornetec.Html.Model.Elements;

/// <summary>
/// Inline container whose run content can be split and compared piece by piece, such as a hyperlink
/// or underline.
/// </summary>
public interface IDivisibleRunContent : IRunContent, IHtmlContainer
{
}
