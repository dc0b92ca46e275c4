/*
 * Holds a namespace and local-name pair that names a complex type by value. Instances come from
 * Get, FromXName or an implicit XName conversion, and they compare and hash on both parts so they
 * can serve as lookup keys.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Schema;

/// <summary>
/// A wrapper that acts like an XMLSchemaComplexType, but is not a XMLSchemaComplexType. It is instead used as a lookup into a collection of XMLSchema.globalComplexTypes.
/// </summary>
public class ComplexTypeReference : System.IEquatable<ComplexTypeReference>
{
    public XNamespace Namespace { get; }
    public string LocalName { get; }

    private ComplexTypeReference(XNamespace xNamespace, string localName)
    {
        Namespace = xNamespace;
        LocalName = localName;
    }

    public static ComplexTypeReference Get(XNamespace xNamespace, string localName)
    {
        return new ComplexTypeReference(xNamespace, localName);
    }

    public static ComplexTypeReference FromXName(XName name)
    {
        return new ComplexTypeReference(name.Namespace, name.LocalName);
    }

    public static implicit operator ComplexTypeReference(XName name)
    {
        return FromXName(name);
    }

    public bool Equals(ComplexTypeReference? other)
    {
        if (other == null)
        {
            return false;
        }

        // The class defines no == operator, so this is a reference check that skips the field
        // comparison.
        if (this == other)
        {
            return true;
        }

        return Namespace.Equals(other.Namespace) && LocalName == other.LocalName;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        // For a non-ComplexTypeReference, `as` yields null, so the typed Equals returns false.
        return this == obj || Equals(obj as ComplexTypeReference);
    }

    public override int GetHashCode()
    {
        // Multiplication binds tighter than XOR, so the namespace hash is scaled by 397 before the
        // local-name hash is mixed in.
        return Namespace.GetHashCode() * 397 ^ LocalName.GetHashCode();
    }
}
