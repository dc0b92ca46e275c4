/*
 * Finds enums in an assembly that are marked for Newtonsoft's StringEnumConverter. It checks that
 * each member serializes to the same JSON under Newtonsoft and System.Text.Json, and that each
 * library reads the other's output back to that member. Mismatches builds on StringEnums and
 * returns one line per failing member, so an empty list means all members agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.TestUtilities
{
    /// <summary>
    /// Reflection-based helpers for the per-SDK generated-enum round-trip test.
    /// </summary>
    public static class GeneratedEnumWire
    {
        private static readonly JsonSerializerOptions SerializerOptions = new() { Converters = { new JsonStringEnumConverter() } };

        public static IReadOnlyList<Type> StringEnums(Assembly assembly)
        {
            var result = new List<Type>();
            // Keeps only enums whose attribute names exactly StringEnumConverter; a subclass
            // converter or a missing attribute leaves the enum out.
            result.AddRange(assembly.GetTypes().Where(type => type.IsEnum && type.GetCustomAttribute<Newtonsoft.Json.JsonConverterAttribute>()?.ConverterType == typeof(Newtonsoft.Json.Converters.StringEnumConverter)));
            return result;
        }

        public static IReadOnlyList<string> Mismatches(Assembly assembly)
        {
            var result = new List<string>();
            // A member is reported if the two JSON strings differ, if System.Text.Json reads
            // Newtonsoft's string back as another value, or if Newtonsoft reads System.Text.Json's
            // string back as another value.
            result.AddRange(StringEnums(assembly).SelectMany(type => Enum.GetValues(type).Cast<object>(), (type, member) => (type, member)).Select(x => (x, newtonsoft: Newtonsoft.Json.JsonConvert.SerializeObject(x.member))).Select(x => (x, stj: JsonSerializer.Serialize(x.x.member, x.x.type, SerializerOptions))).Where(x => x.x.newtonsoft != x.stj || !x.x.x.member.Equals(JsonSerializer.Deserialize(x.x.newtonsoft, x.x.x.type, SerializerOptions)) || !x.x.x.member.Equals(Newtonsoft.Json.JsonConvert.DeserializeObject(x.stj, x.x.x.type))).Select(x => $"{x.x.x.type.Name}.{x.x.x.member}: Newtonsoft {x.x.newtonsoft}, System.Text.Json {x.stj}"));
            return result;
        }
    }
}
