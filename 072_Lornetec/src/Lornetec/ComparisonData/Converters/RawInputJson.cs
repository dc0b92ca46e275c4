/*
 * Deserializes JSON text into any requested type with one shared options object, which also reads
 * the strings NaN, Infinity and -Infinity as floating-point numbers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Lornetec.ComparisonData.Converters {
  public static class RawInputJson {
    public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
    public static T Deserialize<T>(string json) {
      return JsonSerializer.Deserialize<T>(json, Options);
    }
  }
}
