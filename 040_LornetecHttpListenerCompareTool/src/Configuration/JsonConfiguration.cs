using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.HttpListener.CompareTool.Configuration;

/// <summary>
/// Provides consistent JSON serialization configuration for the entire HttpListener API.
/// Handles enum serialization with snake_case naming to match client expectations.
/// </summary>
public static class JsonConfiguration
{
    /// <summary>
    /// JSON serializer options configured for the HttpListener API.
    /// Uses snake_case for enum values and property names to match client expectations.
    /// </summary>
    public static JsonSerializerOptions ApiOptions { get; } = new JsonSerializerOptions
    {
        // Use snake_case for property names
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,

        // Write indented JSON for readability
        WriteIndented = true,

        // Ignore null values in serialized output
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,

        // Allow case-insensitive property matching during deserialization
        PropertyNameCaseInsensitive = true,

        // Skip comments in JSON
        ReadCommentHandling = JsonCommentHandling.Skip,

        // Allow trailing commas
        AllowTrailingCommas = true,

        // Convert enum values to snake_case strings
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower, allowIntegerValues: true)
        },

        // Number handling for numeric strings
        NumberHandling = JsonNumberHandling.AllowReadingFromString
    };

    /// <summary>
    /// Serializes an object to JSON using the API configuration.
    /// </summary>
    /// <typeparam name="T">The type to serialize</typeparam>
    /// <param name="value">The object to serialize</param>
    /// <returns>JSON string representation</returns>
    public static string Serialize<T>(T value)
    {
        return JsonSerializer.Serialize(value, ApiOptions);
    }

    /// <summary>
    /// Deserializes JSON to an object using the API configuration.
    /// </summary>
    /// <typeparam name="T">The type to deserialize to</typeparam>
    /// <param name="json">The JSON string to deserialize</param>
    /// <returns>Deserialized object</returns>
    public static T? Deserialize<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, ApiOptions);
    }

    /// <summary>
    /// Deserializes JSON to an object using the API configuration.
    /// </summary>
    /// <param name="json">The JSON string to deserialize</param>
    /// <param name="type">The type to deserialize to</param>
    /// <returns>Deserialized object</returns>
    public static object? Deserialize(string json, Type type)
    {
        return JsonSerializer.Deserialize(json, type, ApiOptions);
    }
}
