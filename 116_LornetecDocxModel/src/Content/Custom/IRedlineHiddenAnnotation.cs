/*
 * Marks content that carries a settable redline-hidden flag.
 */
namespace Lornetec.Docx.Model.Content.Custom;

public interface IRedlineHiddenAnnotation
{
    bool RedlineHidden { get; set; }
}
