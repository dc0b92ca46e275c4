/*
 * Run content that carries settable math element properties, both as a property and through a
 * setter method.
 */
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public interface IStyledMathRunContent : IRunContent
{
    MathElementProperties MathStyle { get; set; }
    IStyledMathRunContent SetMathStyle(MathElementProperties style);
}
