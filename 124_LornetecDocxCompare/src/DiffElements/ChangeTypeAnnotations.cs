/*
 * Reads a ChangeType from an element attribute, treating a missing attribute as Match.
 */
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal static class ChangeTypeAnnotations
    {
        public static ChangeType Read(IReadOnlyXElement element, XName attribute)
        {
            var attributeValue = element.AttributeValue(attribute);
            if (attributeValue == null)
            {
                return ChangeType.Match;
            }
            // Parsing ignores case, and a text that does not name a defined ChangeType throws
            // InvalidCaseException.
            if (!EnumUtils.TryParseDefined<ChangeType>(attributeValue, true, out var result))
            {
                throw new InvalidCaseException(attributeValue);
            }
            return result;
        }
    }
}
