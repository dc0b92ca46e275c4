/*
 * Supplies the viewer's default settings and display labels. The ViewerStateHelper getters each
 * read one value from Configuration.Settings and convert it to the viewer's own type: either
 * through FEBundleEnumMappings.ToBundle or, for navigation keys, through a new
 * DefaultKeyboardShortcuts. The ToUserFriendlyString extensions turn setting enums into fixed
 * labels. DefaultKeyboardShortcuts turns the shortcut setting into the pair of key strings the
 * viewer binds for next and previous change.
 */
using System;
using System.Globalization;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.CompareSelector;
using ElraVan.WebHost;
using log4net;

namespace Lornetec.CompareTool.Viewer
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Converts enums to user-friendly strings matching desktop settings.
        /// </summary>
        public static string ToUserFriendlyString(this ComparisonOutput type)
        {
            // Only Redline and TrackChangesWord get their own label; every other ComparisonOutput
            // value, including any added later, falls through to the side-by-side label.
            return type switch
            {
                ComparisonOutput.Redline => "Redline view",
                ComparisonOutput.TrackChangesWord => "Word Tracked Changes",
                _ => "Side-by-side view"
            };
        }
    }
    
    /// <summary>
    /// A helper class to manage the viewer state and behaviour settings.
    /// </summary>
    public static class ViewerStateHelper
    {
        public const string ViewerChangesTypeBothFriendlyString = "Content and Style changes";
        public const string ViewerChangesTypeChangeFriendlyString = "Content changes only";
        public const string ViewerViewModeSbsFriendlyString = "Side-By-Side View";
        public const string ViewerViewModeSingleDocFriendlyString = "Single Document View";

        public static ELegacyVisibleOperationsKindCustomization GetDefaultChangesType()
        {
            // The setting's enum is converted to the viewer's enum by the ToBundle overload that
            // matches the setting's type, so each getter depends on a mapping existing for that
            // type.
            return FEBundleEnumMappings.ToBundle(Configuration.Settings.DefaultViewerChangesType.Value);
        }

        public static EViewType GetDefaultViewMode()
        {
            return FEBundleEnumMappings.ToBundle(Configuration.Settings.DefaultViewerViewMode.Value);
        }

        public static EChangeListVisibility GetDefaultSidePanelVisibility()
        {
            return FEBundleEnumMappings.ToBundle(Configuration.Settings.ChangeListVisibility.Value);
        }

        public static IKeyboardShortcuts GetDefaultKeyboardShortcuts()
        {
            // A new instance is built on every call, so a changed shortcut setting applies to the
            // next caller.
            return new DefaultKeyboardShortcuts(Configuration.Settings.ViewerChangeNavigationShortcuts.Value);
        }
        
        /// <summary>
        /// An unparsable or missing value leaves threshold at 0. Parsing uses the invariant culture,
        /// so "1.5" is read the same under every culture.
        /// </summary>
        public static float GetFontSizeChangeThreshold()
        {
            float threshold;
            // NumberStyles.Float allows surrounding whitespace, a leading sign, a decimal point
            // and an exponent, and AllowThousands adds group separators, so "1,234.5" gives 1234.5
            // and "1e1" gives 10.
            float.TryParse(Configuration.Settings.FontSizeChangeThreshold.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out threshold);
            return threshold;
        }
        public static string ToUserFriendlyString(this ViewerChangesType type)
        {
            // This is a two-way choice: any value other than Both gets the content-only label.
            return type == ViewerChangesType.Both
                ? ViewerChangesTypeBothFriendlyString
                : ViewerChangesTypeChangeFriendlyString;
        }

        public static string ToUserFriendlyString(this ViewerViewMode mode)
        {
            // Any value other than SingleDocument, not just an explicit side-by-side value, gets
            // the side-by-side label.
            return mode == ViewerViewMode.SingleDocument
                ? ViewerViewModeSingleDocFriendlyString
                : ViewerViewModeSbsFriendlyString;
        }
    }

    public class DefaultKeyboardShortcuts : IKeyboardShortcuts
    {
        public string NextOperation { get; set; }
        public string PreviousOperation { get; set; }

        /// <summary>
        /// Both properties are set in every branch, so an instance never leaves the constructor
        /// with a null key string.
        /// </summary>
        public DefaultKeyboardShortcuts(Configuration.ViewerChangeNavigationShortcutsType shortcutType)
        {
            switch (shortcutType)
            {
                case Configuration.ViewerChangeNavigationShortcutsType.CtrlArrows:
                    NextOperation = "ctrl+right";
                    PreviousOperation = "ctrl+left";
                    break;
                case Configuration.ViewerChangeNavigationShortcutsType.F7F8:
                    NextOperation = "f8";
                    PreviousOperation = "f7";
                    break;
                case Configuration.ViewerChangeNavigationShortcutsType.CtrlPN:
                    NextOperation = "ctrl+n";
                    PreviousOperation = "ctrl+p";
                    break;
                // An unrecognised setting value gets the same keys as CtrlArrows.
                default:
                    NextOperation = "ctrl+right";
                    PreviousOperation = "ctrl+left";
                    break;
            }
        }

    }
}
