/*
 * Stores one iManage refresh token per endpoint and client ID as a file encrypted with Windows
 * DPAPI for the current user. The read, save and remove operations all derive the file name
 * through BuildFilePath, so equivalent endpoint/client pairs always reach the same file. Reads
 * decrypt the bytes and deserialize a JSON record. Saves serialize the record, encrypt it and
 * replace the file through a temporary copy. The listed IO, crypto, access and JSON errors are
 * logged instead of thrown, and a failed read is reported as no token.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using log4net;

namespace Lornetec.Dms.Imanage.Auth
{
    internal sealed class DpapiImanageTokenStore : IImanageTokenStore
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DpapiImanageTokenStore));
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = false
        };

        /// <summary>
        /// The same entropy is passed to both Protect and Unprotect, and DPAPI only decrypts with
        /// the entropy used to encrypt. Changing this value makes every existing token file fail to
        /// decrypt, so reads return false.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Lornetec.iManage.TokenStore.v1");
        private static readonly string DefaultDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Lornetec",
            "iManageTokens");

        private readonly string tokensDirectory;

        public DpapiImanageTokenStore(IImanageTokenStorePathProvider? pathProvider = null)
        {
            // A provider whose TokensDirectory is null also falls back to the per-user local
            // application data folder.
            tokensDirectory = pathProvider?.TokensDirectory ?? DefaultDirectory;
        }

        public bool TryGetRefreshToken(string endpointUrl, string clientId, out ImanageStoredRefreshToken? token)
        {
            token = null;
            string filePath = BuildFilePath(endpointUrl, clientId);
            if (!File.Exists(filePath))
            {
                return false;
            }

            try
            {
                byte[] encrypted = File.ReadAllBytes(filePath);
                byte[] plain = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
                string json = Encoding.UTF8.GetString(plain);
                ImanageStoredRefreshToken? stored = JsonSerializer.Deserialize<ImanageStoredRefreshToken>(json, JsonOptions);
                // A file that decrypts and parses but holds no refresh token counts as absent.
                // This includes JSON "null", which deserializes to a null record.
                if (stored?.RefreshToken is null)
                {
                    return false;
                }

                token = stored;
                return true;
            }
            catch (Exception ex) when (ex is IOException or CryptographicException or UnauthorizedAccessException or JsonException)
            {
                // Only the four listed exception types are caught; any other propagates to the
                // caller. The out token stays null in both the caught and the missing-file cases.
                Log.Warn("Failed reading iManage refresh token from secure store.", ex);
                return false;
            }
        }

        public void SaveRefreshToken(string endpointUrl, string clientId, string refreshToken)
        {
            string filePath = BuildFilePath(endpointUrl, clientId);
            try
            {
                // CreateDirectory does nothing when the folder already exists, so repeated saves
                // are fine.
                Directory.CreateDirectory(tokensDirectory);
                string json = JsonSerializer.Serialize(new ImanageStoredRefreshToken
                {
                    RefreshToken = refreshToken,
                    SavedAtUtc = DateTimeOffset.UtcNow
                }, JsonOptions);

                byte[] plain = Encoding.UTF8.GetBytes(json);
                byte[] encrypted = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);
                // The encrypted bytes go to a side file first and are then moved over the target
                // with overwrite. A failed write therefore leaves the existing token file as it
                // was.
                string tempPath = filePath + ".tmp";
                File.WriteAllBytes(tempPath, encrypted);
                File.Move(tempPath, filePath, overwrite: true);
            }
            catch (Exception ex) when (ex is IOException or CryptographicException or UnauthorizedAccessException)
            {
                // Failures are logged and not rethrown, so a caller cannot tell from this method
                // whether the token was stored.
                Log.Warn("Failed saving iManage refresh token to secure store.", ex);
            }
        }

        public void RemoveRefreshToken(string endpointUrl, string clientId)
        {
            string filePath = BuildFilePath(endpointUrl, clientId);
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Log.Warn("Failed deleting iManage refresh token from secure store.", ex);
            }
        }

        private string BuildFilePath(string endpointUrl, string clientId)
        {
            // Uses the canonical form when Config.EndpointUrl parses the input, otherwise the
            // trimmed raw text. Both parts are then lowercased, so differences in case or
            // surrounding whitespace map to one file.
            string normalizedEndpoint = Config.EndpointUrl.TryCreate(endpointUrl, out Config.EndpointUrl? parsed)
                ? parsed!.Canonical
                : endpointUrl.Trim();
            string material = normalizedEndpoint.ToLowerInvariant() + "|" + clientId.Trim().ToLowerInvariant();
            // SHA-256 yields 32 bytes, which become 64 uppercase hex characters plus ".bin". This
            // keeps characters such as ':' and '/' from the URL out of the file name.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(material));
            string fileName = Convert.ToHexString(hash) + ".bin";
            return Path.Combine(tokensDirectory, fileName);
        }
    }
}
