/*
 * Paired Preprocess and Postprocess hooks that act on a content container and return nothing.
 */
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.Model.SerializationTransforms
{
    internal interface IDocxContentTransform
    {
        void Preprocess(DocxContentContainer container);
        void Postprocess(DocxContentContainer container);
    }
}
