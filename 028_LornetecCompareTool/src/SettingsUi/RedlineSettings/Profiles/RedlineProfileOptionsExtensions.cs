/*
 * Converts stored profile settings into list options, then offers chainable decorators that add
 * group headers and the two special entries. Each decorator takes and returns a sequence. Because
 * the special entries have no ParentName, grouping after adding them places them among the
 * ungrouped profiles.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.Profiles;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles
{
    public static class RedlineProfileOptionsExtensions
    {
        /// <summary>
        /// OrderBy sorts false before true, so the default profile comes first, and because the
        /// sort is stable the rest keep their input order.
        /// </summary>
        public static IEnumerable<RedlineProfileOption> ToRedlineProfileOptions(
            this IEnumerable<RedlineProfileSettings> profiles, string defaultProfileName) => profiles
            .Select(p => p.ToRedlineProfileOption(defaultProfileName))
            .OrderBy(p => !p.Default); // Default first so scrolling isn't necessary

        public static RedlineProfileOption ToRedlineProfileOption(this RedlineProfileSettings p,
            string defaultProfileName)
        {
            // "Basic" gets the localised default name for display only, while Name keeps the
            // stored value, so the Default check and later lookups use the raw name.
            string name = p.Name == "Basic" ? Lornetec.Culture.Settings.DefaultProfileName : p.Name;

            return new RedlineProfileOption
            {
                Name = p.Name,
                LocalisedName = name,
                ReadOnly = p.ReadOnly,
                Default = p.Name == defaultProfileName,
                ParentName = p.TeamName
            };
        }

        /// <summary>
        /// Returns null for a null or empty group, so ungrouped profiles get no header.
        /// </summary>
        private static RedlineProfileOption GroupName(string groupName)
        {
            if (!groupName.IsNullOrEmpty())
            {
                return new RedlineProfileOption
                {
                    Name = groupName,
                    IsGroupHeader = true,
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The create entry goes at the very end.
        /// </summary>
        public static IEnumerable<RedlineProfileOption> WithCreateProfileOption(this IEnumerable<RedlineProfileOption> profiles) =>
            profiles.Append(RedlineProfileOption.CreateNewProfile);

        /// <summary>
        /// GroupBy orders groups by each ParentName's first appearance and keeps members in input
        /// order. For example, A(team T), B(no team), C(team T) becomes header T, A, C, B, because
        /// A and C end up adjacent.
        /// </summary>
        public static IEnumerable<RedlineProfileOption> WithGroupHeaders(this IEnumerable<RedlineProfileOption> profiles) =>
            profiles
            .GroupBy(p => p.ParentName)
            .SelectMany(g =>
                new[] { GroupName(g.Key) }
                    .WhereNotNull()
                    .Concat(g.ToList()));

        /// <summary>
        /// Factory defaults are placed before everything else.
        /// </summary>
        public static IEnumerable<RedlineProfileOption> WithFactoryDefaultsOption(this IEnumerable<RedlineProfileOption> profiles) =>
            new[] { RedlineProfileOption.FactoryDefaults }.Concat(profiles);
    }
}
