/*
 * Run content with an optional run style, a redline-hidden flag and run ids, with the style
 * settable through a property or a method.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content;

public interface IStyledRunContent : IRunContent, IRedlineHiddenAnnotation, IRunProvenance
{
    Style<RunProperties>? Style { get; set; }
    IStyledRunContent SetStyle(Style<RunProperties>? style);
}
