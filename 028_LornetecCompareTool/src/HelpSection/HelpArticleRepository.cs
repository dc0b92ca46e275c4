using Newtonsoft.Json;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Text;

namespace Lornetec.CompareTool.HelpSection;

/// <summary>
/// Repository for help articles.
/// </summary>
internal class HelpArticleRepository
{
    /// <summary>
    /// Loads help articles from a resources.
    /// </summary>
    /// <param name="resourceBytes">Help article resources.</param>
    /// <returns>Help articles dictionary.</returns>
    public Dictionary<HelpArticleKey, string> LoadHelpArticlesFromResource(byte[] resourceBytes)
    {
        return DeserializeJsonData(Encoding.UTF8.GetString(resourceBytes));
    }

    /// <summary>
    /// Deserializes json data to a dictionary
    /// with the correct <see cref="HelpArticleKey"/> with <see cref="HelpArticleKey.Unknown"/> fallback.
    /// </summary>
    /// <param name="json">Json to be parsed.</param>
    /// <returns>Help articles dictionary.</returns>
    private static Dictionary<HelpArticleKey, string> DeserializeJsonData(string json)
    {
        // Fails when the JSON deserialises to null.
        HelpArticlesData data = JsonConvert.DeserializeObject<HelpArticlesData>(json).AssertNotNull();

        var dictionary = new Dictionary<HelpArticleKey, string>();
        // Only enum names become keys; page names that match no enum member are ignored.
        foreach (string keyName in Enum.GetNames<HelpArticleKey>())
        {
            HelpArticleKey enumKey = Enum.Parse<HelpArticleKey>(keyName);
            
            if (data.Pages.TryGetValue(keyName, out string? link))
            {
                dictionary[enumKey] = link;
            }
            else if (enumKey == HelpArticleKey.Unknown && !dictionary.ContainsKey(HelpArticleKey.Unknown))
            {
                dictionary[HelpArticleKey.Unknown] = "https://help.example/";
            }
        }

        return dictionary;
    }
}
