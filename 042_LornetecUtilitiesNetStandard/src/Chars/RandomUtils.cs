using System;
using System.Security.Cryptography;

namespace Lornetec.Utilities.NetStandard.Chars;

public static class RandomUtils
{
    private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

    /// <summary>
    /// A random string of ASCII letters (a-z, A-Z) of the given length, for generated names and
    /// ids that must not clash with existing ones.
    /// </summary>
    public static string RandomAscii(int length)
    {
        var chars = new char[length];
        for (var i = 0; i < length; i++)
        {
            chars[i] = Letters[RandomNumberGenerator.GetInt32(Letters.Length)];
        }

        return new string(chars);
    }
}
