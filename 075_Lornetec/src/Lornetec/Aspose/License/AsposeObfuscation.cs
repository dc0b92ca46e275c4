using System.Security.Cryptography;

namespace Lornetec.Aspose.License;

public static class AsposeObfuscation
{
    public static byte[]? DeobfuscateLicence(byte[] licenceBytes)
    {
        // Input of 32 bytes or fewer has no payload after the hash prefix, so null is returned;
        // LicenseRepository turns that into an AsposeLicenseException.
        if (licenceBytes.Length <= 32)
        {
            return null;
        }
        
        var checksumBytes = new byte[32];
        var licenceBytesWithoutChecksum = new byte[licenceBytes.Length - 32];

        Array.Copy(licenceBytes, checksumBytes, 32);
        Array.Copy(licenceBytes, 32, licenceBytesWithoutChecksum, 0, licenceBytes.Length - 32);

        return XorWithKey(checksumBytes, licenceBytesWithoutChecksum);
    }
    
    public static byte[] ObfuscateLicence(byte[] licenceBytes)
    { 
        using var sha256 = SHA256.Create();  
        var checksumBytes = sha256.ComputeHash(licenceBytes);
        var xoredBytes = XorWithKey(checksumBytes, licenceBytes);

        var obfuscatedBytes = new byte[checksumBytes.Length + xoredBytes.Length];
    
        Array.Copy(checksumBytes, obfuscatedBytes, checksumBytes.Length);
        Array.Copy(xoredBytes, 0, obfuscatedBytes, checksumBytes.Length, xoredBytes.Length);

        return obfuscatedBytes;
    }

    private static byte[] XorWithKey(byte[] key, byte[] data)
    {
        var xoredBytes = new byte[data.Length];
        for (var i = 0; i < data.Length; i++)
        {
            // The key repeats cyclically: with a 32-byte key, the data byte at index 32 is XORed
            // with key[0] again.
            xoredBytes[i] = Convert.ToByte(key[i % key.Length] ^ data[i]);
        }
        return xoredBytes;
    }
}
