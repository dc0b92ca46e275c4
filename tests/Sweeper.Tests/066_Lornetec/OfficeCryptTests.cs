/*
 * Runs OfficeCrypt.Decrypt on small in-memory inputs with a password, then checks either the
 * returned stream or the thrown MsocException.
 */
using System.IO;
using Lornetec.Office.Crypt;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Sweeper.Tests;

/// <summary>
/// OfficeCrypt against the msoc library found beside the tests (here the stand-in from stubs/msoc,
/// which decrypts nothing).
/// </summary>
public class OfficeCryptTests
{
    [Fact]
    public void Decrypt_of_an_unprotected_package_returns_an_unchanged_copy()
    {
        byte[] package = [(byte)'P', (byte)'K', 3, 4, 20, 0, 0, 0, 8, 0];
        var crypt = new OfficeCrypt(TempFileFactory.Default);

        using var result = crypt.Decrypt(new MemoryStream(package), "secret");

        Assert.Equal(package, result.ToArray());
        // The copy is rewound so callers can read it from the start.
        Assert.Equal(0, result.Position);
    }

    [Fact]
    public void Decrypt_failure_carries_the_native_code()
    {
        byte[] compoundFile = [0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1];
        var crypt = new OfficeCrypt(TempFileFactory.Default);

        var error = Assert.Throws<MsocException>(() => crypt.Decrypt(new MemoryStream(compoundFile), "secret"));

        // The exception exposes the library's error code as an enum value, together with a
        // non-empty message.
        Assert.Equal(MsocErrorCode.MSOC_ERR_NOT_SUPPORT, error.ErrorCode);
        Assert.False(string.IsNullOrEmpty(error.Message));
    }
}
