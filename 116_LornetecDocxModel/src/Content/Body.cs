using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>The body of a document.</summary>
    public class Body : DocxContentContainer
    {
        #region Construction

        public Body()
        {
        }

        /// <summary>
        /// Children must be block content, since Clone later casts them back to IBlockContent.
        /// </summary>
        public Body(IEnumerable<IBlockContent> content) : this()
        {
            Add(content);
        }

        #endregion Construction

        #region DocxContent

        /// <summary>
        /// The read-only view of this body: the body itself when it already is one (as in a parsed
        /// document), otherwise a read-only copy holding the same block content.
        /// </summary>
        public IReadOnlyBody AsReadOnly() => this as IReadOnlyBody ?? new BodyCore(Elements().Cast<IBlockContent>());

        public override DocxContent Clone()
        {
            // Rebuilds from the same child instances rather than cloning each child.
            return new Body(Elements().Cast<IBlockContent>());
        }

        public override DocxContentContainer CloneWithoutChildren()
        {
            return new Body();
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // Children are not flattened here, so each child's sequence of elements is added as
            // one nested item.
            yield return new XElement(XNames.W.body,
                    Elements().Select(e => e.ToXElement(part)).ToArray());
        }

        #endregion DocxContent
    }
}
