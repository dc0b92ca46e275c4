/*
 * Wraps a metadata XML document together with its loaded bytes, so an unedited document writes
 * back byte-for-byte and an edited one is re-serialized.
 */
using System.Xml.Linq;

namespace Lornetec.Opc;

/// <summary>A package-owned metadata XML part with its exact committed bytes.</summary>
internal readonly record struct OpcMetadataDocument(XDocument Document, byte[]? OriginalBytes, bool Dirty)
{
    /// <summary>
    /// Keeps the original bytes but sets Dirty, so Serialize re-serializes.
    /// </summary>
    internal OpcMetadataDocument WithEdit(XDocument edited) => new(edited, this.OriginalBytes, Dirty: true);

    internal bool IsPreserved => !this.Dirty && this.OriginalBytes is not null;

    internal byte[] Serialize() => !this.Dirty && this.OriginalBytes is not null
        ? this.OriginalBytes!
        : OpcXml.Serialize(this.Document);
}
