using System.Security.Cryptography;

namespace Lornetec.ThirdParty.License;

public static class XorObfuscation
{
    /// <summary>
    /// Layout is a 32-byte SHA-256 prefix followed by the scrambled body; the prefix doubles as the
    /// XOR key. The checksum is not re-verified after unscrambling.
    /// </summary>
    public static byte[]? DeobfuscateLicence(byte[] licenceBytes)
    {
        // Needs to be large enough for a checksum
        if (licenceBytes.Length <= 32)
        {
            return null;
        }

        byte[] checkSum = new byte[32];
        byte[] key = new byte[licenceBytes.Length - 32];

        Array.Copy(licenceBytes, checkSum, 32);
        Array.Copy(licenceBytes, 32, key, 0, licenceBytes.Length - 32);
        return XorWith(checkSum, key);
    }

    // Really this is just to not keep the licences obviously in the repo, to avoid some very
    // basic scraping.
    public static byte[] ObfuscateLicence(byte[] licenceBytes)
    {
        // Hashing the plain licence gives a 32-byte key that is stored alongside the data it
        // scrambles.
        byte[] hash = SHA256.HashData(licenceBytes);
        byte[] encrypted = XorWith(hash, licenceBytes);

        byte[] result = new byte[hash.Length + encrypted.Length];
        Array.Copy(hash, result, hash.Length);
        Array.Copy(encrypted, 0, result, hash.Length, encrypted.Length);
        return result;
    }

    private static byte[] XorWith(byte[] key, byte[] data)
    {
        byte[] result = new byte[data.Length];

        for (int i = 0; i < data.Length; i++)
        {
            // The key repeats every 32 bytes, e.g. data byte 40 uses key byte 8; applying XorWith
            // twice restores the input.
            result[i] = Convert.ToByte(key[i % key.Length] ^ data[i]);
        }

        return result;
    }
}
