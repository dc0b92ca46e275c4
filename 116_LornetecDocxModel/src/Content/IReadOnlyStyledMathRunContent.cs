/*
 * Styled run content that carries math element properties alongside its run-properties style.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Content.Math;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyStyledMathRunContent : IReadOnlyStyledRunContent
    {
        MathElementProperties MathStyle { get; }
    }
}
