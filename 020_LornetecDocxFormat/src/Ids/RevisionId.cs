/*
 * Wraps a revision's w:id text as a typed id; the element overload asserts that the attribute
 * exists before reading it.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Format.Ids
{
    public sealed class RevisionId : RelationshipId<RevisionId>
    {
        private RevisionId(string id)
            : base(id)
        {
        }

        public static RevisionId From(string id)
        {
            return new RevisionId(id);
        }

        public static RevisionId From(IReadOnlyXElement e)
        {
            return From(e.Attribute(XNames.W.id).AssertNotNull().Value);
        }
    }
}
