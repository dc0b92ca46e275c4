/*
 * Represents a bookmark end marker that can sit between blocks or inside paragraphs. It holds only
 * the id of the bookmark it closes and writes that id back as a w:bookmarkEnd element.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Marks the end of a bookmark.
    /// </summary>
    public class BookmarkEnd : DocxContent, IBlockContent, IParagraphContent
    {
        #region Fields

        private readonly BookmarkId _BookmarkId;

        #endregion

        #region Construction

        public BookmarkEnd(BookmarkId id)
        {
            _BookmarkId = id;
        }

        public BookmarkId Id => _BookmarkId;

        #endregion

        #region DocxContent

        public override DocxContent Clone()
        {
            return new BookmarkEnd(Id);
        }

        /// <summary>
        /// Only the id is written. Nothing here checks that a BookmarkStart with the same id
        /// exists.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            yield return new XElement(XNames.W.bookmarkEnd,
                    new XAttribute(XNames.W.id, Id));
        }

        #endregion
    }
}
