/*
 * Maps ViewerChangeNavigationShortcutsType values to the key-combination labels shown in general
 * settings and parses those labels back. The forward dictionary is the only definition of the
 * pairs, and the reverse map is built by inverting it, so every label must be distinct. Unmapped
 * values and unknown labels throw ArgumentOutOfRangeException. ShortcutsFriendly lists the labels
 * for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool.SettingsUi.GeneralSettings
{
    public static class ViewerChangeNavigationShortcutsHelper
    {
        private static readonly Dictionary<ViewerChangeNavigationShortcutsType, string> _shortcutsToString = new()
        {
            {ViewerChangeNavigationShortcutsType.CtrlArrows, "Ctrl + ← / Ctrl + →"},
            {ViewerChangeNavigationShortcutsType.F7F8, "F7 / F8"},
            {ViewerChangeNavigationShortcutsType.CtrlPN, "Ctrl + P / Ctrl + N"},
        };

        /// <summary>
        /// Inverting with ToDictionary throws if two shortcuts share a label, which would make this
        /// class's static initialization fail.
        /// </summary>
        private static readonly Dictionary<string, ViewerChangeNavigationShortcutsType> _stringToShortcuts =
            _shortcutsToString.ToDictionary(kv => kv.Value, kv => kv.Key);

        public static string ToFriendlyString(this ViewerChangeNavigationShortcutsType shortcuts)
        {
            if (!_shortcutsToString.TryGetValue(shortcuts, out var friendlyString))
            {
                throw new ArgumentOutOfRangeException(nameof(shortcuts), shortcuts, null);
            }

            return friendlyString;
        }

        public static ViewerChangeNavigationShortcutsType FromFriendlyString(string friendlyString)
        {
            // The lookup compares characters exactly, so a label must match the arrow characters
            // and spacing of the stored text, and a null label throws ArgumentNullException from
            // TryGetValue.
            if (!_stringToShortcuts.TryGetValue(friendlyString, out var state))
            {
                throw new ArgumentOutOfRangeException(nameof(friendlyString), friendlyString, null);
            }

            return state;
        }

        /// <summary>
        /// Returns a fresh list each time, built from the forward dictionary's values.
        /// </summary>
        public static IList<string> ShortcutsFriendly => _shortcutsToString.Values.ToList();
    }
}
