/*
 * Represents a bookmark start marker that can sit between blocks or inside paragraphs. It holds an
 * id and a name, which Clone copies unchanged and which are written out as a w:bookmarkStart
 * element.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Marks the start of a bookmark.
    /// </summary>
    public class BookmarkStart : DocxContent, IBlockContent, IParagraphContent
    {
        #region Fields

        private readonly BookmarkId _Id;
        private readonly string _Name;

        #endregion

        #region Construction

        public BookmarkStart(
            BookmarkId id, string name)
        {
            _Id = id;
            _Name = name;
        }

        public BookmarkId Id => _Id;
        public string Name => _Name;

        #endregion

        #region DocxContent

        /// <summary>
        /// The clone keeps the same Id, and no new id is issued here.
        /// </summary>
        public override DocxContent Clone()
        {
            return new BookmarkStart(Id, Name);
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // A null Name is written as an empty w:name attribute instead of being left out.
            yield return new XElement(XNames.W.bookmarkStart,
                    new XAttribute(XNames.W.id, Id),
                    new XAttribute(XNames.W.name, Name ?? string.Empty));
        }

        #endregion
    }
}
