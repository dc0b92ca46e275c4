using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Short identifiers for serialized values: lowercase hexadecimal without leading zeros, in the
/// invariant culture (companion of <see cref="SerializationExtensions"/>).
/// </summary>
public static class HexSerializationExtensions
{
    public static string IntToShortHexString(this int value)
    {
        return value.ToString("x", CultureInfo.InvariantCulture);
    }
}
