/*
 * Wraps an endnote's w:id text as a typed id and marks it for JSON through ToStringConverter; its
 * ToString returns the raw id text. From(element) asserts that the attribute exists.
 */
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Docx.Format.Ids
{
    [Serializable]
    [JsonConverter(typeof(ToStringConverter<EndnoteId>))]
    public class EndnoteId : RelationshipId<EndnoteId>
    {
        private EndnoteId(string id)
            : base(id)
        {
        }

        public static EndnoteId From(string id)
        {
            return new EndnoteId(id);
        }

        public static EndnoteId From(IReadOnlyXElement e)
        {
            return From(e.Attribute(XNames.W.id).AssertNotNull().Value);
        }

        /// <summary>
        /// Missing and empty w:id both return false, so a caller can skip such elements without an
        /// exception.
        /// </summary>
        public static bool TryFrom(IReadOnlyXElement e, [MaybeNullWhen(false)] out EndnoteId endnoteId)
        {
            var id = e.Attribute(XNames.W.id)?.Value;
            if (string.IsNullOrEmpty(id))
            {
                endnoteId = null;
                return false;
            }

            endnoteId = From(id);
            return true;
        }
    }
}
