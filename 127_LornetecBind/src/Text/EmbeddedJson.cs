/*
 * Reads a JSON resource embedded in this assembly under the "Lornetec.Bind.Text." prefix into T,
 * throwing when the resource is absent or deserializes to null.
 */
using System;
using System.IO;
using System.Text.Json;

namespace Lornetec.Bind.Text;

internal static class EmbeddedJson
{
    public static T Load<T>(string name)
    {
        using System.IO.Stream stream = typeof(EmbeddedJson).Assembly.GetManifestResourceStream("Lornetec.Bind.Text." + name)
            ?? throw new InvalidOperationException(name + " is not embedded");
        // Web options match camelCase property names case-insensitively, and a literal JSON null
        // lands on the throw.
        return JsonSerializer.Deserialize<T>(stream, JsonSerializerOptions.Web)
            ?? throw new System.IO.InvalidDataException(name + " is empty");
    }
}
