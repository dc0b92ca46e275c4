namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The obfuscation OOXML mandates for embedded fonts: the first 32 bytes are
/// XORed with the 16-byte font GUID key, reversed, cycling.
/// </summary>
internal static class FontObfuscation
{
    internal const int ObfuscatedPrefixLength = 32;

    /// <summary>
    /// Reverses the prefix obfuscation over <paramref name="data"/> in place.
    /// Returns the same array, or <see langword="null"/> when the data is
    /// shorter than the obfuscated prefix or the key is unusable.
    /// </summary>
    public static byte[]? TryDeobfuscate(byte[] data, string? fontKey)
    {
        ArgumentNullException.ThrowIfNull(data);
        // The data array is changed in place, so a caller that needs the raw bytes must pass a
        // copy.
        if (data.Length < ObfuscatedPrefixLength || !TryParseKey(fontKey, out byte[] key))
            return null;

        for (int i = 0; i < ObfuscatedPrefixLength; i++)
            data[i] ^= key[i % 16];

        return data;
    }

    // Braces and dashes are ignored; anything but exactly 32 hex digits
    // (a malformed w:fontKey) leaves the data untouched rather than corrupt.
    internal static bool TryParseKey(string? fontKey, out byte[] key)
    {
        key = [];
        if (string.IsNullOrWhiteSpace(fontKey))
            return false;

        Span<char> hex = stackalloc char[ObfuscatedPrefixLength];
        int count = 0;
        foreach (char c in fontKey)
        {
            if (c is '{' or '}' or '-')
                continue;
            // The length check comes before storing into hex, so a 33rd hex digit is rejected
            // instead of running past the buffer.
            if (count == hex.Length || !Uri.IsHexDigit(c))
                return false;
            hex[count++] = c;
        }

        if (count != hex.Length)
            return false;

        var bytes = new byte[16];
        for (int i = 0; i < 16; i++)
            bytes[i] = (byte)((Uri.FromHex(hex[2 * i]) << 4) | Uri.FromHex(hex[2 * i + 1]));

        // Reversing turns the key from digit order into the order the XOR loop uses, so the last
        // parsed byte pairs with data byte 0.
        Array.Reverse(bytes);
        key = bytes;
        return true;
    }
}
