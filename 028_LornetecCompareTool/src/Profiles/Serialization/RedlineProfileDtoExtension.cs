/*
 * Serializes redline profiles to JSON by first mapping them to the version 2 DTO shapes and then
 * calling ToJson on the result. A single profile becomes one DTO, while a sequence of profiles is
 * wrapped in one container.
 */
using Lornetec.CompareTool.Profiles.Serialization.V2;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using Lornetec.Json;

namespace Lornetec.CompareTool.Profiles.Serialization
{
    public static class RedlineProfileDtoExtension
    {
        internal static string ExportAsJson(this RedlineProfileSettings redlineProfileSettings)
        {
            var dtoV2 = RedlineProfileDtoV2Extensions.ToDtoV2(redlineProfileSettings);
            var json = dtoV2.ToJson();
            return json;
        }

        internal static string ExportAsJson(this IEnumerable<RedlineProfileSettings> profiles)
        {
            var dtoV2 = RedlineProfileDtoV2Extensions.ToContainerV2(profiles);
            var json = dtoV2.ToJson();

            return json;
        }
    }
}
