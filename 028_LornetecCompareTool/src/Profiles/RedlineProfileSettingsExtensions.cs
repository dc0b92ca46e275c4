/*
 * Flattens a profile into a map from each public instance property name to the property value's
 * string form, with null values kept as null. SaveProfiles uses this map to build telemetry
 * records.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Lornetec.CompareTool.Profiles;

internal static class RedlineProfileSettingsExtensions
{
    public static Dictionary<string, string?> ToDictionary(this RedlineProfileSettings settings)
    {
        var result = new Dictionary<string, string?>();

        foreach (var prop in typeof(RedlineProfileSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            try
            {
                // A property whose getter throws, or that needs index arguments, is caught below
                // and left out of the map.
                var value = prop.GetValue(settings);
                result.Add(prop.Name, value?.ToString());
            }
            catch (Exception)
            {
                // Skip properties that cannot be accessed
                continue;
            }
        }

        return result;
    }
}
