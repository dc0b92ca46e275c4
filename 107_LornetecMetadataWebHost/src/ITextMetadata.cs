/*
 * Pairs a text value with an ETextMetadataKind naming what kind of metadata it is; the string is
 * omitted from JSON when null.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface ITextMetadata
    {
        [JsonPropertyAttribute("kind", NullValueHandling = NullValueHandling.Ignore)]
        ETextMetadataKind Kind
        {
            get;
            set;
        }
        [JsonPropertyAttribute("value", NullValueHandling = NullValueHandling.Ignore)]
        string Value
        {
            get;
            set;
        }
    }
}
