/*
 * Maps ChangeListVisibilityType values to the labels shown in general settings and parses those
 * labels back. A single dictionary defines the pairs, and the reverse lookup is built by inverting
 * it, so each label must be unique. Both directions throw ArgumentOutOfRangeException for a value
 * or label that is not mapped. PanelStatesFriendly supplies the labels as a list for the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.Viewer;

namespace Lornetec.CompareTool.SettingsUi.GeneralSettings
{
    public static class ChangeListVisibilityHelper
    {
        private static readonly Dictionary<ChangeListVisibilityType, string> _menuStateToString = new()
        {
            {ChangeListVisibilityType.Shown, "Shown"},
            {ChangeListVisibilityType.Hidden, "Hidden"},
            {
                ChangeListVisibilityType.RememberBetweenComparisons, 
                "Remember between comparisons"
            },
        };

        /// <summary>
        /// ToDictionary throws on a duplicate key, so two values sharing a label would make the
        /// static initialization of this class fail.
        /// </summary>
        private static readonly Dictionary<string, ChangeListVisibilityType> _stringToMenuState =
            _menuStateToString.ToDictionary(kv => kv.Value, kv => kv.Key);

        public static string ToFriendlyString(this ChangeListVisibilityType state)
        {
            if (!_menuStateToString.TryGetValue(state, out var friendlyString))
            {
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            return friendlyString;
        }

        public static ChangeListVisibilityType FromFriendlyString(string friendlyString)
        {
            // Matching is exact and case-sensitive, and because TryGetValue rejects a null key,
            // null input throws ArgumentNullException rather than ArgumentOutOfRangeException.
            if (!_stringToMenuState.TryGetValue(friendlyString, out var state))
            {
                throw new ArgumentOutOfRangeException(nameof(friendlyString), friendlyString, null);
            }

            return state;
        }

        /// <summary>
        /// Builds a new list on every access, so callers can modify the result without changing the
        /// dictionary.
        /// </summary>
        public static IList<string> PanelStatesFriendly => _menuStateToString.Values.ToList();
    }
}
