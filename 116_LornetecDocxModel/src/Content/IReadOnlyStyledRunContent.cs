/*
 * Base for run content that carries a run-properties style and inherits the redline-hidden flag
 * from IReadOnlyRedlineHiddenAnnotation.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyStyledRunContent : IReadOnlyRunContent, IReadOnlyRedlineHiddenAnnotation
    {
        Style<RunProperties> Style { get; }
    }
}
