using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Alternate content to use if there is not support for the highest
    /// requirement version.
    /// </summary>
    public partial class AlternateContentFallback : DocxContentContainer
    {
        /// <summary>
        /// Holds the mc:Fallback branch that readers use when no choice's Requires is met. It has
        /// no attributes, so only children are kept.
        /// </summary>
        /// <summary>
        /// Copies the content (content that already has a parent is cloned as it is added).
        /// </summary>
        protected AlternateContentFallback(AlternateContentFallback other)
            : this(other.Elements())
        {
        }

        public AlternateContentFallback(IEnumerable<IDocxContent> content)
        {
            Add(content);
        }

        public override DocxContent Clone()
        {
            return new AlternateContentFallback(this);
        }

        #region DocxContent

        public override DocxContentContainer CloneWithoutChildren()
        {
            return new AlternateContentFallback(Enumerable.Empty<IDocxContent>());
        }

        /// <summary>
        /// Each child may yield several elements; they are flattened in order under one
        /// mc:Fallback.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            yield return new XElement(XNames.MC.Fallback,
                    Elements().SelectMany(e => e.ToXElement(part)).ToArray());
        }

        #endregion DocxContent
    }
}
