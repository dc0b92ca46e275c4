using System.Text.Json;
using Lornetec.HttpListener.CompareTool.Configuration;

namespace Lornetec.HttpListener.CompareTool;

/// <summary>
/// Applies the API's JSON settings (<see cref="JsonConfiguration.ApiOptions"/>: snake_case names and
/// enums, nulls left out, lenient reading) to the host's controller serializer, so controller
/// replies match what the rest of the API writes.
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
    }
}
