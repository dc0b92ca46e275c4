/*
 * Maps a property element's local name to its MergedAttributeProperty subclass: ind to Indent,
 * spacing to ParagraphSpacing and lang to Lang. Any other name throws ArgumentOutOfRangeException,
 * and the namespace is ignored.
 */
using System;
using System.Collections.Generic;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
    internal static class MergedAttributePropertyFactory
    {
        public static MergedAttributeProperty Create(
            XName name, IEnumerable<IReadOnlyXAttribute> attributes)
        {
            return name.LocalName switch
            {
                "ind" => new Indent(attributes),
                "spacing" => new ParagraphSpacing(attributes),
                "lang" => new Lang(attributes),
                _ => throw new ArgumentOutOfRangeException(nameof(name), name, "unhandled merged attr property"),
            };
        }
    }
}
