/*
 * FileNameLexer.Lex must read "1.2.13" as a SemVer token, and "3-4-2020" as exactly one date token
 * that is flagged ambiguous and whose Ordinal is the ticks of 4 March 2020, so the month comes
 * first.
 */
using Lornetec.CompareTool.Services.VersionOrdering;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The order tokens read from file names.
/// </summary>
public sealed class FileNameLexerTests
{
    [Fact]
    public void A_dotted_version_is_a_version_and_an_ambiguous_date_ranks_month_first()
    {
        Assert.Contains(FileNameLexer.Lex("Contract 1.2.13"), t => t.Type == TokenType.SemVer && t.Text == "1.2.13");

        var date = Assert.Single(FileNameLexer.Lex("Memo 3-4-2020"), t => t.Type == TokenType.Date);
        Assert.True(date.IsAmbiguous);
        Assert.Equal(new DateTime(2020, 3, 4).Ticks, date.Ordinal);
    }
}
