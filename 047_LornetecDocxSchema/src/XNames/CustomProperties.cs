/*
 * Supplies XName constants for custom-properties parts, plus a default-namespace declaration.
 */
using Lornetec.Xml;
using JetBrains.Annotations;

namespace Lornetec.Docx.Schema.XNames;

public static class XP
{
    #region Defined names

    static readonly XNamespace nsCustomProperties =
        "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
    public static readonly XName Properties = nsCustomProperties + nameof(Properties);
    public static readonly XName property = nsCustomProperties + nameof(property);
    /// <summary>
    /// These three carry no namespace, so they match only unprefixed attributes.
    /// </summary>
    public static readonly XName fmtid = nameof(fmtid);
    public static readonly XName name = nameof(name);
    public static readonly XName pid = nameof(pid);

    #endregion

    #region Misc

    /// <summary>
    /// Adding it to a root makes this namespace the default, so its elements serialize without a
    /// prefix.
    /// </summary>
    [Pure]
    public static XAttribute GetDeclarationAsDefault() => new("xmlns", nsCustomProperties.NamespaceName);

    #endregion
}
