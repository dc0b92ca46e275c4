/*
 * Holds the three optional parts of an XML declaration as plain strings and renders them as
 * declaration text, leaving out null parts.
 */
using System.Text;

namespace Lornetec.Xml;

/// <summary>
/// The XML declaration of a document (version, encoding, standalone).
/// </summary>
public class XDeclaration
{
    public XDeclaration(string? version, string? encoding, string? standalone)
    {
        Version = version;
        Encoding = encoding;
        Standalone = standalone;
    }

    public XDeclaration(XDeclaration other) : this(other.Version, other.Encoding, other.Standalone)
    {
    }

    public string? Version { get; set; }

    public string? Encoding { get; set; }

    public string? Standalone { get; set; }

    public override string ToString()
    {
        // Parts appear in the fixed order version, encoding, standalone, and values are not
        // escaped. Version "1.0", Encoding null and Standalone "yes" give <?xml version="1.0"
        // standalone="yes"?>.
        var sb = new StringBuilder("<?xml");
        if (Version != null) sb.Append(" version=\"").Append(Version).Append('"');
        if (Encoding != null) sb.Append(" encoding=\"").Append(Encoding).Append('"');
        if (Standalone != null) sb.Append(" standalone=\"").Append(Standalone).Append('"');
        return sb.Append("?>").ToString();
    }
}
