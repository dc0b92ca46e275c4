/*
 * HresultToName turns listed HRESULT values into their symbolic names and turns an unlisted value,
 * such as 1, into "UNKNOWN".
 */
using Lornetec.COM;
using Xunit;

namespace Lornetec.Common.Tests;

public class ComConstantsTests
{
    [Theory]
    [InlineData(0x00000000u, "S_OK")]
    [InlineData(0x80020006u, "DISP_E_UNKNOWNNAME")]
    [InlineData(0x8002000Cu, "DISP_E_UNKNOWNLCID")]
    [InlineData(0x8007000Eu, "E_OUTOFMEMORY")]
    [InlineData(0x00000001u, "UNKNOWN")]
    public void HresultToName_NamesKnownCodesOnly(uint hResult, string expected) =>
        Assert.Equal(expected, Constants.HresultToName(hResult));
}
