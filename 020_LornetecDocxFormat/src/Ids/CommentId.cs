/*
 * Wraps a comment's w:id text as a typed id; the element overload asserts that the attribute
 * exists before reading it.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Format.Ids
{
    public sealed class CommentId : RelationshipId<CommentId>
    {
        private CommentId(string id)
            : base(id)
        {
        }

        public static CommentId From(string id)
        {
            return new CommentId(id);
        }

        public static CommentId From(IReadOnlyXElement e)
        {
            return From(e.Attribute(XNames.W.id).AssertNotNull().Value);
        }
    }
}
