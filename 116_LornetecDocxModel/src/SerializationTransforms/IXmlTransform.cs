/*
 * Paired pre- and post-processing hooks that act on an XML root element.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Model.SerializationTransforms
{
    internal interface IXmlTransform
    {
        void Preprocess(XElement root);
        void Postprocess(XElement root);
    }
}
