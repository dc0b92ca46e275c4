/*
 * Tests the text-matching rules of Lornetec.Bind.Text. QueryCompiler turns search terms and
 * catalogue patterns into .NET regex strings that follow ECMAScript rules for dot, \w,
 * backreferences and case, returning null for patterns it cannot translate. The same file covers
 * template digit counts, calendar date checks, Unicode normalization and the suppression rules
 * that decide whether a person span is kept.
 */
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Xunit;

namespace Lornetec.Bind.Tests;

public class TextRulesTests
{
    /// <summary>
    /// Compiles the translated pattern string through Matcher.RegexOf, so every assertion exercises
    /// the translation and the compile step together.
    /// </summary>
    private static bool Finds(string netPattern, string text) => Matcher.RegexOf(netPattern).IsMatch(text);

    [Fact]
    public void TermRegex_FindsWholeWordIgnoringCase()
    {
        // The term has two spaces, yet it matches "SMITH\n jones", so a run of whitespace in the
        // term matches any run of whitespace, newlines included.
        var net = QueryCompiler.TermRegex("Smith  Jones", wholeWord: true, matchCase: false);

        Assert.True(Finds(net, "to SMITH\n jones today"));
        Assert.False(Finds(net, "Smithjones"));
        // Whole-word matching rejects a word running straight on ("Smithjones") and one with extra
        // letters at the end ("Joneses").
        Assert.False(Finds(net, "Smith Joneses"));
    }

    [Fact]
    public void Translation_DotExcludesEveryEcmaScriptLineTerminator()
    {
        // With the second argument true the pattern keeps case; the tests below pass false where
        // case is ignored.
        var net = QueryCompiler.ToNet(new CompiledPattern("a.b", true, null))!;

        Assert.True(Finds(net, "a-b"));
        // Both U+2028 and carriage return stop the dot, as ECMAScript line terminators do.
        Assert.False(Finds(net, "a\u2028b"));
        Assert.False(Finds(net, "a\rb"));
    }

    [Fact]
    public void Translation_WordClassIsAsciiOnly()
    {
        // \w is limited to ASCII letters, digits and underscore, so "é" fails the whole-string
        // match.
        var net = QueryCompiler.ToNet(new CompiledPattern(@"^\w+$", true, null))!;

        Assert.True(Finds(net, "abc_1"));
        Assert.False(Finds(net, "café"));
    }

    [Fact]
    public void Translation_BackreferenceIgnoresCaseWhenThePatternDoes()
    {
        var net = QueryCompiler.ToNet(new CompiledPattern(@"(ab)\1", false, null))!;

        // Group 1 captures "ab" and the backreference accepts "AB" because the pattern ignores
        // case.
        Assert.True(Finds(net, "abAB"));
    }

    [Fact]
    public void CaseFolding_UnitRelationKeepsKelvinApart_UnicodeRelationJoinsIt()
    {
        // A catalogue pattern is read by UTF-16 unit: 'k' and the Kelvin sign are different.
        var unit = QueryCompiler.ToNet(new CompiledPattern("k", false, null))!;
        Assert.True(Finds(unit, "K"));
        // Compared per UTF-16 unit, U+212A is not a case form of 'k' and does not match.
        Assert.False(Finds(unit, "\u212A"));

        // A term is read by code point under simple case folding: the Kelvin sign folds to 'k'.
        var term = QueryCompiler.TermRegex("k", wholeWord: false, matchCase: false);
        // A term is compared by code point under simple case folding, so U+212A folds to 'k' and
        // matches.
        Assert.True(Finds(term, "\u212A"));
    }

    [Fact]
    public void InvalidPattern_TranslatesToNull()
    {
        // An inline (?i) flag, an unclosed class and a null pattern with its third argument set
        // all translate to null instead of throwing.
        Assert.Null(QueryCompiler.ToNet(new CompiledPattern("(?i)a", true, null)));
        Assert.Null(QueryCompiler.ToNet(new CompiledPattern("[a", true, null)));
        Assert.Null(QueryCompiler.ToNet(new CompiledPattern(null, true, "empty")));
    }

    [Fact]
    public void TemplateNumbering_BoundsReadAsJavaScriptNumbers()
    {
        // Bounds are read like JavaScript numbers: "3-5" gives {3,5}, "04" gives 4, "0x10" is hex
        // 16, and "a" gives NaN, which is written into the regex text as it stands.
        Assert.Equal(@"\d{3,5}", QueryCompiler.TemplateToRegex("{digits:3-5}"));
        Assert.Equal(@"\d{4}", QueryCompiler.TemplateToRegex("{digits:04}"));
        Assert.Equal(@"\d{16}", QueryCompiler.TemplateToRegex("{digits:0x10}"));
        Assert.Equal(@"\d{NaN}", QueryCompiler.TemplateToRegex("{digits:a}"));
    }

    [Fact]
    public void DateCheck_FollowsTheCalendar()
    {
        // 2024 is a leap year and 2023 is not; both day/month/year and ISO year-month-day forms
        // are read, and month 13 fails.
        Assert.True(PatternChecks.Passes(PatternCheck.Date, "29/02/2024"));
        Assert.False(PatternChecks.Passes(PatternCheck.Date, "29/02/2023"));
        Assert.True(PatternChecks.Passes(PatternCheck.Date, "2023-12-31"));
        Assert.False(PatternChecks.Passes(PatternCheck.Date, "2023-13-01"));
    }

    [Fact]
    public void Normalization_DecomposesAndComposes()
    {
        // Canonical decomposition splits "é" into "e" plus a combining acute; compatibility
        // decomposition also splits the "fi" ligature into two letters.
        Assert.Equal("e\u0301", Nfd.Of("\u00e9"));
        Assert.Equal("fi", Nfkd.Of("\ufb01"));
        // A decomposed term matches its precomposed form in the page text.
        Assert.True(Finds(QueryCompiler.TermRegex("Cafe\u0301", true, false), "au café"));
    }

    [Fact]
    public void SuppressionRules_JudgeTitlesAndLetterheads()
    {
        var page = FixturePageText.Of(1, "Before Justice Anna Smith the claimant Mary Jones appeared.", letterhead: "Bell Chambers");
        // Builds a Person span over the first place s occurs in the page text, with confidence
        // 0.9.
        PiiSpan Span(string s) => new(1, page.Text.IndexOf(s), s.Length, PiiLabel.Person, 0.9f);

        // "Justice" just before the name gives the judicial-title reason, and ByRole marks the
        // decision as made from the person's role.
        Assert.Equal(SuppressionReason.JudicialTitle, SuppressionRules.Judge(page, Span("Anna Smith")).Reason);
        Assert.True(SuppressionRules.Judge(page, Span("Anna Smith")).ByRole);
        Assert.Equal(SuppressionReason.Letterhead, SuppressionRules.Judge(page, Span("Bell Chambers")).Reason);
        // "Mary Jones" follows "the claimant", which is neither a title nor the letterhead, so the
        // span is kept.
        Assert.True(SuppressionRules.Judge(page, Span("Mary Jones")).Kept);
    }
}
