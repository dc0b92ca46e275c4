using System;
using System.Collections.Generic;
using System.IO;
using Lornetec.Office.Crypt;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using log4net;

namespace Lornetec.Sweeper.Engine.Cleaners;

/// <summary>
/// The package a file was decrypted into, carrying its own password.
/// </summary>
internal sealed record DecryptedPackage(Stream Stream, string? Password);

/// <summary>
/// Encrypted-OOXML handling shared by the OOXML engines.
///
/// Encrypted OOXML — workbooks, decks and documents — can't be inspected or
/// cleaned without decrypting first, so the contents are bracketed as:
///
///     decrypt → clean → re-encrypt with the same password
/// </summary>
internal sealed class OoxmlEncryption
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(OoxmlEncryption));

    // The signature every ZIP-based Office file opens with, used to recognise an
    // unencrypted package.
    private static readonly byte[] PackageSignature = new byte[] { (byte)'P', (byte)'K', 0x03, 0x04 };

    private readonly OfficeCrypt _crypto = new(Lornetec.Utilities.NetStandard.Files.TempFileFactory.Default);

    /// <summary>
    /// Alternative decryptor, consulted when OfficeCrypt fails to decrypt a file
    /// for any reason other than a wrong or missing password.
    /// </summary>
    private readonly DecryptFallback? _nativeFallback;

    public OoxmlEncryption(DecryptFallback? fallback = null)
    {
        _nativeFallback = fallback;
    }

    /// <summary>
    /// Decrypts an encrypted package with the password resolver's password.
    ///
    /// A plaintext package is passed through as is. On a wrong or missing
    /// password, or an unusable file, an issue is added and false is returned.
    /// The password used is carried by the returned package.
    /// </summary>
    public bool TryDecrypt(
        IPasswordResolver resolver,
        ResourcePath path,
        Stream source,
        List<Issue> issues,
        out DecryptedPackage package)
    {
        // Seekable for the plaintext-signature check and the fallback's rewind.
        source = source.AsSeekable();

        // Any stream starting with the four ZIP signature bytes is treated as unencrypted and
        // passed through without asking the resolver for a password.
        if (IsPlaintextOoxml(source))
        {
            package = new DecryptedPackage(source, null);
            return true;
        }

        // The password is fetched only after the plaintext check, so unencrypted packages never
        // consult the resolver.
        string? password = resolver.GetPassword(path);
        package = new DecryptedPackage(Stream.Null, null);
        try
        {
            package = new DecryptedPackage(_crypto.Decrypt(source, password), password);
            return true;
        }
        catch (MsocException ex) when (ex.ErrorCode == MsoffCode.WrongPassword)
        {
            issues.Add(
                password != null
                    ? new Issue.PasswordInvalid()
                    : new Issue.PasswordRequired());
            return false;
        }
        catch (MsocException ex) when (_nativeFallback is not null)
        {
            // OfficeCrypt could not decrypt this file; try the fallback decryptor
            // from the start of the stream before giving up.
            Log.Warn($"msoffice-crypt decrypt failed ({ex.ErrorCode}), falling back: {ex.Message}");
            // Decrypt may have consumed part of the stream, so the fallback starts again from the
            // beginning.
            source.Position = 0;
            if (_nativeFallback(source, password, issues, out Stream? decryptedStream))
            {
                package = new DecryptedPackage(decryptedStream, password);
                return true;
            }
            return false;
        }
        catch (MsocException ex)
        {
            issues.Add(new Issue.LoadFailure(ex.Message));
            return false;
        }
    }

    /// <summary>
    /// Re-applies the original password once cleaning is done. A package without
    /// a password is returned as is, rewound to its start.
    /// </summary>
    public Stream Reencrypt(Stream cleaned, DecryptedPackage package)
    {
        // A null password marks a package that was never encrypted, so it is handed back
        // unencrypted.
        string? password = package.Password;
        if (password is not null)
        {
            return _crypto.Encrypt(cleaned, password);
        }

        cleaned.Position = 0;
        return cleaned;
    }

    private static bool IsPlaintextOoxml(Stream source)
    {
        // Reads from the current position and restores it, so callers see the stream unmoved; a
        // stream shorter than four bytes is never plaintext.
        long start = source.Position;
        byte[] header = new byte[PackageSignature.Length];
        int read = source.Read(header, 0, header.Length);
        source.Position = start;
        return read == PackageSignature.Length && header.AsSpan().SequenceEqual(PackageSignature);
    }
}
