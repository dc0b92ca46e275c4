/*
 * Wraps a drawing id as a typed id, reading the unqualified "id" attribute rather than w:id.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Docx.Format.Ids
{
    public sealed class DrawingId : RelationshipId<DrawingId>
    {
        private DrawingId(string id)
            : base(id)
        {
        }

        public static DrawingId From(string id)
        {
            return new DrawingId(id);
        }

        public static DrawingId From(IReadOnlyXElement e)
        {
            return From(e.Attribute((XName)"id").AssertNotNull().Value);
        }
    }
}
