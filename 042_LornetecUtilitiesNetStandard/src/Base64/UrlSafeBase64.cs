using System;

namespace Lornetec.Utilities.NetStandard.Base64
{
    /// <summary>
    /// URL-safe base64 ("-" and "_" instead of "+" and "/", no "=" padding) carried as
    /// "base64:&lt;data&gt;" in URIs.
    /// </summary>
    public static class UrlSafeBase64
    {
        public const string Prefix = "base64:";

        /// <summary>Encodes <paramref name="bytes"/> as "base64:" followed by URL-safe base64.</summary>
        public static string EncodeWithPrefix(byte[] bytes)
        {
            return Prefix + Encode(bytes);
        }

        public static string Encode(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Decodes URL-safe or standard base64, with or without the "base64:" prefix and with or
        /// without padding. Invalid data throws <see cref="FormatException"/>.
        /// </summary>
        public static byte[] Decode(string encoded)
        {
            if (encoded.StartsWith(Prefix, StringComparison.Ordinal))
            {
                encoded = encoded.Substring(Prefix.Length);
            }

            var standard = encoded.Replace('-', '+').Replace('_', '/');
            switch (standard.Length % 4)
            {
                case 2: standard += "=="; break;
                case 3: standard += "="; break;
            }

            return Convert.FromBase64String(standard);
        }
    }
}
