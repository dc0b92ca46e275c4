/*
 * Names an item by path segments plus an optional version id and search query. The static helpers
 * turn any object into locators through Json.NET: they serialize it with camelCase names, then
 * read it back.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;

namespace Lornetec.FrontendBundle.FileManager
{
  public class ItemLocator : IItemLocator
  {
    public List<string> Path { get; set; }
    public string VersionIdentifier { get; set; }
    public string SearchQuery { get; set; }

    public ItemLocator(List<string> path, string versionIdentifier = null)
    {
      Path = path;
      VersionIdentifier = versionIdentifier;
    }

    /// <summary>
    /// In the round trip, Json.NET matches member names case-insensitively to Path,
    /// VersionIdentifier and SearchQuery, and ignores other members. Null input gives null.
    /// </summary>
    public static ItemLocator FromObject(object obj)
    {
      var settings = new JsonSerializerSettings
      {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
      };

      return JsonConvert.DeserializeObject<ItemLocator>(JsonConvert.SerializeObject(obj, settings));
    }

    public static List<ItemLocator> FromListObject(object obj)
    {
      var settings = new JsonSerializerSettings
      {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
      };

      // The input must serialize to a JSON array, or deserialization throws.
      return JsonConvert.DeserializeObject<List<ItemLocator>>(JsonConvert.SerializeObject(obj, settings));
    }
  }
}
