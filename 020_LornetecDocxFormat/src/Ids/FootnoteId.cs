/*
 * Wraps a footnote's w:id text as a typed id and marks it for JSON through ToStringConverter; its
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
    [JsonConverter(typeof(ToStringConverter<FootnoteId>))]
    public class FootnoteId : RelationshipId<FootnoteId>
    {
        private FootnoteId(string id)
            : base(id)
        {
        }

        public static FootnoteId From(string id)
        {
            return new FootnoteId(id);
        }

        public static FootnoteId From(IReadOnlyXElement e)
        {
            return From(e.Attribute(XNames.W.id).AssertNotNull().Value);
        }

        /// <summary>
        /// Missing and empty w:id both return false with a null id, so a caller can skip such
        /// elements without an exception.
        /// </summary>
        public static bool TryFrom(IReadOnlyXElement e, [MaybeNullWhen(false)] out FootnoteId footnoteId)
        {
            var id = e.Attribute(XNames.W.id)?.Value;
            if (string.IsNullOrEmpty(id))
            {
                footnoteId = null;
                return false;
            }

            footnoteId = From(id);
            return true;
        }
    }
}
