using System.Collections.Generic;
using System.IO;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners;

/// <summary>
/// Lets a <see cref="DecryptFallback"/> method stand where an <see cref="IOoxmlDecryptFallback"/> is
/// taken (the Word cleaner's own Aspose decryption, when no other fallback is given).
/// </summary>
internal sealed class DelegateDecryptFallback(DecryptFallback decrypt) : IOoxmlDecryptFallback
{
    public bool TryDecrypt(Stream source, string password, List<Issue> issues, out Stream? decrypted)
    {
        var result = decrypt(source, password, issues, out var stream);
        decrypted = stream;
        return result;
    }
}
