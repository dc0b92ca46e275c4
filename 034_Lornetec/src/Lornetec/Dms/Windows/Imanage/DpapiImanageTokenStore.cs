/*
 * Keeps one refresh token per endpoint URL and client ID pair as a small encrypted file for the
 * current Windows user. Saving serialises the token with a UTC timestamp to JSON, encrypts it with
 * ProtectedData under the current-user scope and fixed entropy, and replaces the file through a
 * temporary copy. Reading reverses those steps, and removal deletes the file. BlobPath gives all
 * three operations the same file for the same pair, so they agree only while the directory and the
 * entropy stay unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Lornetec.Dms.Imanage.Auth;
using log4net;

namespace Lornetec.Dms.Windows.Imanage
{
    /// <summary>
    /// Per-user storage of the iManage refresh token, DPAPI- (current-user-) encrypted, one small file per
    /// (<c>{endpointUrl}|{clientId}</c>) key. Files live under <c>%LOCALAPPDATA%\Lornetec\iManageTokens\</c>
    /// unless a path provider supplies another directory.
    /// Needs a Windows user profile and the .NET <c>ProtectedData</c> DPAPI API (Windows-only).
    ///
    /// IO/crypto errors are logged; a failed read is treated as "no token".
    /// </summary>
    internal sealed class DpapiImanageTokenStore : IImanageTokenStore
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DpapiImanageTokenStore));

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = false };

        /// <summary>Application-specific entropy to separate this ciphertext from DPAPI default (or other) apps.</summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Lornetec.iManage.TokenStore.v1");

        private static readonly string DefaultRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Lornetec",
            "iManageTokens");

        /// <summary>
        /// Fixed at construction; every token file this instance reads, writes or deletes lives
        /// here.
        /// </summary>
        private readonly string _directory;

        /// <param name="pathProvider">If null, <see cref="DefaultRoot"/> is used (shared with any caller that does not inject).</param>
        public DpapiImanageTokenStore(IImanageTokenStorePathProvider pathProvider = null)
        {
            _directory = pathProvider?.TokensDirectory ?? DefaultRoot;
        }

        public bool TryGetRefreshToken(
            string endpointUrl,
            string clientId,
            [MaybeNullWhen(false)] out ImanageStoredRefreshToken token)
        {
            token = null;
            string path = BlobPath(endpointUrl, clientId);
            // A missing file means no token was saved or it was removed; this is the normal empty
            // case and is not logged.
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                // If the file vanishes after the existence check, the resulting
                // FileNotFoundException is an IOException and is treated as no token.
                byte[] cipher = File.ReadAllBytes(path);
                // Decryption succeeds only for the same Windows user and the same Entropy bytes.
                // If either changes, existing files throw CryptographicException here, which the
                // catch turns into no token.
                byte[] plain = ProtectedData.Unprotect(cipher, Entropy, DataProtectionScope.CurrentUser);
                ImanageStoredRefreshToken stored = JsonSerializer.Deserialize<ImanageStoredRefreshToken>(
                    Encoding.UTF8.GetString(plain),
                    JsonOptions);
                // A blob that decodes to JSON null or lacks a refresh token counts as absent.
                if (stored?.RefreshToken == null)
                {
                    return false;
                }

                token = stored;
                return true;
            }
            catch (Exception ex)
            {
                // Secure storage can fail for plumbing (profile, permissions, corrupt blob) — treat as no token.
                if (ex is IOException || ex is CryptographicException || ex is UnauthorizedAccessException || ex is JsonException)
                {
                    LOG.Warn("Failed reading iManage refresh token from secure store.", ex);
                    return false;
                }

                // Any other exception type propagates unchanged.
                throw;
            }
        }

        public void SaveRefreshToken(string endpointUrl, string clientId, string refreshToken)
        {
            string path = BlobPath(endpointUrl, clientId);
            try
            {
                // Created on each save so that a first save, or a save after the directory was
                // deleted, still works; it does nothing when the directory exists.
                Directory.CreateDirectory(_directory);
                string json = JsonSerializer.Serialize(
                    new ImanageStoredRefreshToken { RefreshToken = refreshToken, SavedAtUtc = DateTimeOffset.UtcNow },
                    JsonOptions);
                byte[] plain = Encoding.UTF8.GetBytes(json);
                byte[] cipher = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);
                // Writing to a sibling temp file and then moving it over the target keeps the
                // target from being left half-written; if the write throws, the existing blob
                // stays in place.
                string temp = path + ".tmp";
                File.WriteAllBytes(temp, cipher);
                File.Move(temp, path, overwrite: true);
            }
            catch (Exception ex)
            {
                // JsonException is not caught here because only serialisation happens. Save
                // failures are logged and swallowed, so callers get no signal that the token was
                // not stored.
                if (ex is IOException || ex is CryptographicException || ex is UnauthorizedAccessException)
                {
                    LOG.Warn("Failed saving iManage refresh token to secure store.", ex);
                    return;
                }

                throw;
            }
        }

        public void RemoveRefreshToken(string endpointUrl, string clientId)
        {
            string path = BlobPath(endpointUrl, clientId);
            try
            {
                // Removing a token that was never saved does nothing.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is UnauthorizedAccessException)
                {
                    LOG.Warn("Failed deleting iManage refresh token from secure store.", ex);
                    return;
                }

                throw;
            }
        }

        private string BlobPath(string endpointUrl, string clientId)
        {
            // The same endpoint and client ID always give the same file name, so save, read and
            // remove address one file per pair; the save's .tmp file sits next to it.
            return Path.Combine(_directory, ImanageTokenKey.Hash(endpointUrl, clientId) + ".bin");
        }
    }
}
