using Lornetec.Office.Crypt;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Sweeper.Engine.Cleaners;

/// <summary>
/// A decrypted view of an OOXML package, and the password its cleaned output should be
/// re-encrypted with — so decryption and re-encryption can never disagree.
/// </summary>
/// <param name="Stream">The decrypted package; the caller's own stream when unencrypted.</param>
/// <param name="Password">
/// The password to re-encrypt the cleaned package with, or <c>null</c> when the package was
/// not encrypted to begin with.
/// </param>
internal sealed record DecryptedPackage(Stream Stream, string? Password);

internal sealed class OoxmlEncryption
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(OoxmlEncryption));

	/// <summary>The OPC file signature every unencrypted OOXML package begins with.</summary>
	private static readonly byte[] OpcSignature = "PK\x03\x04"u8.ToArray();

	private readonly OfficeCrypt officeCrypt;
	private readonly IOoxmlDecryptFallback? fallback;

	public OoxmlEncryption(IOoxmlDecryptFallback? fallback = null)
	{
		officeCrypt = new OfficeCrypt(TempFileFactory.Default);
		this.fallback = fallback;
	}

	/// <summary>
	/// Decrypts the package, resolving the password first. Returns <c>false</c> when access
	/// was denied — the rejection is already reported, and the caller must not treat the
	/// stream as a document.
	/// </summary>
	public bool TryDecrypt(
		IPasswordResolver resolver,
		ResourcePath path,
		Stream source,
		List<Issue> issues,
		out DecryptedPackage package)
	{
		// The header peek and the fallback both rewind the source, so it has to be seekable.
		source = source.AsSeekable();

		// Input that starts with the zip signature is taken as is, and no password is resolved for
		// it.
		if (IsUnencrypted(source))
		{
			package = new(source, null);
			return true;
		}

		var password = resolver.GetPassword(path);
		package = new(Stream.Null, null);

		try
		{
			package = new(officeCrypt.Decrypt(source, password), password);
			return true;
		}
		catch (MsocException e) when (e.ErrorCode == MsocErrorCode.MSOC_ERR_BAD_PASSWORD)
		{
			// A wrong-password error with no password at all means none was supplied, so it is
			// reported as required rather than invalid.
			issues.Add(password is null
				? new Issue.PasswordRequired()
				: new Issue.PasswordInvalid());
			return false;
		}
		catch (MsocException e)
		{
			if (fallback is null)
			{
				// A real failure must not masquerade as a wrong password above.
				issues.Add(new Issue.LoadFailure(e.Message));
				return false;
			}

			Log.Warn($"msoffice-crypt decrypt failed ({e.ErrorCode}), falling back: {e.Message}");
			// The failed attempt may have consumed the source, so the fallback must start from the
			// beginning.
			source.Position = 0;

			if (!fallback.TryDecrypt(source, password, issues, out var decrypted))
			{
				return false;
			}

			package = new(decrypted, password);
			return true;
		}
	}

	/// <summary>
	/// Re-encrypts a cleaned package with the same password it was decrypted with, so the
	/// output keeps its protection instead of being written in the clear.
	/// </summary>
	public Stream Reencrypt(Stream cleaned, DecryptedPackage package)
	{
		var password = package.Password;
		// Unencrypted input leaves as the same cleaned stream, only rewound.
		if (password is null)
		{
			cleaned.Position = 0;
			return cleaned;
		}

		return officeCrypt.Encrypt(cleaned, password);
	}

	private static bool IsUnencrypted(Stream source)
	{
		var start = source.Position;
		var header = new byte[OpcSignature.Length];
		var read = source.Read(header, 0, header.Length);
		source.Position = start;
		// Input shorter than the four-byte signature counts as encrypted and goes to decryption.
		return read == header.Length && header.SequenceEqual(OpcSignature);
	}
}
