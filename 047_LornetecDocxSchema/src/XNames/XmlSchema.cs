/*
 * Defines XName constants for reading XML Schema documents. Element names such as complexType and
 * sequence are in the XSD namespace. Attribute names such as name, type and minOccurs have no
 * namespace, because LINQ to XML reads unprefixed attributes that way. Keywords like base,
 * namespace, default and ref need the @ prefix, yet nameof(@base) still yields "base".
 */
using Lornetec.Xml;

// ReSharper disable InconsistentNaming
#pragma warning disable SYSLIB1054
namespace Lornetec.Docx.Schema.XNames;

public static class XSD
{
    #region Defined names

    /// <summary>
    /// Declared first so that the element names below see it initialized.
    /// </summary>
    static readonly XNamespace nsXmlSchemaDefinition = "http://www.w3.org/2001/XMLSchema";
    public static readonly XName all = nsXmlSchemaDefinition + nameof(all);
    public static readonly XName any = nsXmlSchemaDefinition + nameof(any);
    public static readonly XName attribute = nsXmlSchemaDefinition + nameof(attribute);
    public static readonly XName attributeGroup = nsXmlSchemaDefinition + nameof(attributeGroup);
    public static readonly XName choice = nsXmlSchemaDefinition + nameof(choice);
    public static readonly XName complexContent = nsXmlSchemaDefinition + nameof(complexContent);
    public static readonly XName complexType = nsXmlSchemaDefinition + nameof(complexType);
    public static readonly XName element = nsXmlSchemaDefinition + nameof(element);
    public static readonly XName enumeration = nsXmlSchemaDefinition + nameof(enumeration);
    public static readonly XName extension = nsXmlSchemaDefinition + nameof(extension);
    public static readonly XName group = nsXmlSchemaDefinition + nameof(group);
    public static readonly XName import = nsXmlSchemaDefinition + nameof(import);
    public static readonly XName length = nsXmlSchemaDefinition + nameof(length);
    public static readonly XName maxInclusive = nsXmlSchemaDefinition + nameof(maxInclusive);
    public static readonly XName maxLength = nsXmlSchemaDefinition + nameof(maxLength);
    public static readonly XName minInclusive = nsXmlSchemaDefinition + nameof(minInclusive);
    public static readonly XName pattern = nsXmlSchemaDefinition + nameof(pattern);
    public static readonly XName restriction = nsXmlSchemaDefinition + nameof(restriction);
    public static readonly XName sequence = nsXmlSchemaDefinition + nameof(sequence);
    public static readonly XName simpleContent = nsXmlSchemaDefinition + nameof(simpleContent);
    public static readonly XName simpleType = nsXmlSchemaDefinition + nameof(simpleType);
    public static readonly XName union = nsXmlSchemaDefinition + nameof(union);

    /// <summary>
    /// These names are unqualified, so XElement.Attribute(XSD.type) finds a type attribute with no
    /// prefix but not one bound to any namespace.
    /// </summary>
    public static readonly XName @namespace = nameof(@namespace);
    public static readonly XName schemaLocation = nameof(schemaLocation);
    public static readonly XName name = nameof(name);
    public static readonly XName type = nameof(type);
    /// <summary>
    /// XSD.@base is the unprefixed base attribute, distinct from XML.@base, which is xml:base.
    /// </summary>
    public static readonly XName @base = nameof(@base);
    public static readonly XName value = nameof(value);
    public static readonly XName use = nameof(use);
    public static readonly XName @default = nameof(@default);
    public static readonly XName memberTypes = nameof(memberTypes);
    public static readonly XName @ref = nameof(@ref);
    public static readonly XName minOccurs = nameof(minOccurs);
    public static readonly XName maxOccurs = nameof(maxOccurs);

    /// <summary>
    /// processContents also carries no namespace, like the attribute names above.
    /// </summary>
    public static readonly XName processContents = nameof(processContents);

    #endregion
}
