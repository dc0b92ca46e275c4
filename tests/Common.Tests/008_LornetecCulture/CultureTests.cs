/*
 * Checks SupportedCulture and the string localizer. Culture identifiers come from the enum
 * member's value and not its name, both in extension methods and in Newtonsoft JSON. The localizer
 * accepts only "Set.Key" keys naming a known resource set, and it has text for every string
 * property of each resource class. UseForCurrentRequest changes the thread's cultures only within
 * its scope.
 */
using System.Globalization;
using System.Reflection;
using Lornetec.Culture;
using Lornetec.Culture.il8n;
using Newtonsoft.Json;
using Xunit;

namespace Lornetec.Common.Tests;

public class CultureTests
{
    [Theory]
    [InlineData(SupportedCulture.EnUS, "en-US", "en")]
    [InlineData(SupportedCulture.CyGB, "cy-GB", "cy")]
    [InlineData(SupportedCulture.FilPH, "fil-PH", "fil")]
    public void Identifiers_ComeFromEnumMember_AndLanguageIsThePartBeforeTheDash(
        SupportedCulture culture, string identifier, string language)
    {
        Assert.Equal(identifier, culture.ToIdentifier());
        // The language is everything before the dash, so it can be two or three letters: "fil-PH"
        // gives "fil".
        Assert.Equal(language, culture.ToLanguageCode());
        Assert.Equal(identifier, culture.ToCultureInfo().Name);
    }

    [Fact]
    public void Json_HoldsTheCultureIdentifier_NotTheMemberName()
    {
        // Newtonsoft writes "pt-BR", not the member name PtBR, and reads "de-DE" back to DeDE.
        Assert.Equal("\"pt-BR\"", JsonConvert.SerializeObject(SupportedCulture.PtBR));
        Assert.Equal(SupportedCulture.DeDE, JsonConvert.DeserializeObject<SupportedCulture>("\"de-DE\""));
    }

    [Theory]
    [InlineData("Cancel")]
    [InlineData("Shared.Cancel.Extra")]
    [InlineData("NoSuchResources.Cancel")]
    public void Localizer_RejectsKeysWithoutExactlyOneDot_OrAnUnknownResourceSet(string key)
    {
        // A key with no dot, with two dots, or with an unknown set name throws from the indexer
        // instead of returning an empty text.
        Assert.Throws<InvalidKeyException>(() => new StringLocalizer()[key]);
    }

    [Theory]
    [InlineData(typeof(Culture.CompareSelector))]
    [InlineData(typeof(Culture.ComparisonProgress))]
    [InlineData(typeof(Culture.Export))]
    [InlineData(typeof(Culture.Messages))]
    [InlineData(typeof(Culture.Settings))]
    [InlineData(typeof(Culture.Shared))]
    public void Localizer_FindsATextForEveryKeyOfAResourceClass(Type resourceClass)
    {
        var localizer = new StringLocalizer();
        // Each public static string property becomes a key "Class.Property", the same form the
        // localizer requires.
        var keys = resourceClass.GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string))
            .Select(p => $"{resourceClass.Name}.{p.Name}").ToList();

        // Stops a class with no string properties from passing vacuously through Assert.All.
        Assert.NotEmpty(keys);
        Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(localizer[key]), key));
    }

    [Fact]
    public void UseForCurrentRequest_RestoresTheAmbientCultures_AndLeavesTheManagersCulture()
    {
        var before = CultureInfo.CurrentUICulture;
        var managed = CultureManager.CurrentCulture;

        // Inside the scope both current cultures are ja-JP while CultureManager's own culture
        // stays as it was; after disposal the UI culture is restored.
        using (CultureManager.UseForCurrentRequest(SupportedCulture.JaJP))
        {
            Assert.Equal("ja-JP", CultureInfo.CurrentCulture.Name);
            Assert.Equal("ja-JP", CultureInfo.CurrentUICulture.Name);
            Assert.Equal(managed, CultureManager.CurrentCulture);
        }

        Assert.Equal(before, CultureInfo.CurrentUICulture);
    }
}
