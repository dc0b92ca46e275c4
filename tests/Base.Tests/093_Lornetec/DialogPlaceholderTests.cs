/*
 * Checks DialogPlaceholder.BuildContentWithPlaceholders, which puts the contact text in place of
 * every {{CONTACT_PLACEHORDER}} token in a dialog string.
 */
using Lornetec.Utilities.NetFramework.Windows;
using Xunit;

namespace Lornetec.Base.Tests;

public class DialogPlaceholderTests
{
    [Fact]
    public void ReplacesEveryContactToken()
    {
        string text = "Contact {{CONTACT_PLACEHORDER}} or write to {{CONTACT_PLACEHORDER}}.";

        string result = DialogPlaceholder.BuildContentWithPlaceholders(text, "help@example.test");

        // Both occurrences are replaced, not just the first.
        Assert.Equal("Contact help@example.test or write to help@example.test.", result);
    }

    [Fact]
    public void TextWithoutToken_IsUnchanged()
    {
        Assert.Equal("No contact here.", DialogPlaceholder.BuildContentWithPlaceholders("No contact here.", "x"));
    }

    [Fact]
    public void NullContact_RemovesToken()
    {
        // A null contact removes the token, and the space before it stays.
        Assert.Equal("Ask ", DialogPlaceholder.BuildContentWithPlaceholders("Ask {{CONTACT_PLACEHORDER}}", null));
    }
}
