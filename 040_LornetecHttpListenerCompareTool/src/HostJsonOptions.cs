using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Lornetec.HttpListener.CompareTool.Configuration;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.CompareTool;

/// <summary>
/// Applies the API's JSON settings (<see cref="JsonConfiguration.ApiOptions"/>: snake_case names and
/// enums, nulls left out, lenient reading) to the host's controller serializer, so controller
/// replies match what the rest of the API writes. The models still name their wire keys with
/// Newtonsoft attributes (as the Web API host read them); those names are kept here, unless the
/// member carries its own System.Text.Json name.
/// </summary>
public static class HostJsonOptions
{
    public static void Configure(JsonSerializerOptions options)
    {
        var api = JsonConfiguration.ApiOptions;
        options.PropertyNamingPolicy = api.PropertyNamingPolicy;
        options.DefaultIgnoreCondition = api.DefaultIgnoreCondition;
        options.PropertyNameCaseInsensitive = api.PropertyNameCaseInsensitive;
        options.ReadCommentHandling = api.ReadCommentHandling;
        options.AllowTrailingCommas = api.AllowTrailingCommas;
        options.NumberHandling = api.NumberHandling;
        foreach (var converter in api.Converters)
        {
            options.Converters.Add(converter);
        }
        options.TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseNewtonsoftNames } };
    }

    /// <summary>
    /// [JsonProperty("name")] wins; otherwise a type's [JsonObject] naming strategy (camelCase, or the
    /// declared names for the default strategy); otherwise the snake_case policy stands.
    /// </summary>
    private static void UseNewtonsoftNames(JsonTypeInfo typeInfo)
    {
        if (typeInfo.Kind != JsonTypeInfoKind.Object)
        {
            return;
        }

        var strategy = typeInfo.Type.GetCustomAttribute<Newtonsoft.Json.JsonObjectAttribute>()?.NamingStrategyType;
        foreach (var property in typeInfo.Properties)
        {
            if (property.AttributeProvider is not MemberInfo member || member.IsDefined(typeof(JsonPropertyNameAttribute), true))
            {
                continue;
            }

            var explicitName = member.GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>()?.PropertyName;
            if (explicitName != null)
            {
                property.Name = explicitName;
            }
            else if (strategy == typeof(CamelCaseNamingStrategy))
            {
                property.Name = JsonNamingPolicy.CamelCase.ConvertName(member.Name);
            }
            else if (strategy == typeof(DefaultNamingStrategy))
            {
                property.Name = member.Name;
            }
        }
    }
}
