/*
 * Holds the palette key that side-by-side view uses for each kind of change.
 */
using Lornetec.WPF;

namespace Lornetec.FrontendBundle.ComparisonViewer {
    /// <summary>
    /// Every slot is a plain settable property. An unset slot holds the enum's zero value, because
    /// nothing here assigns a default.
    /// </summary>
    public class SideBySideMarkupScheme : ISideBySideMarkupScheme {
        public ESideBySideColorPaletteKey Delete { get; set; }
        public ESideBySideColorPaletteKey Ignore { get; set; }
        public ESideBySideColorPaletteKey Insert { get; set; }
        public ESideBySideColorPaletteKey Match { get; set; }
        public ESideBySideColorPaletteKey Modify { get; set; }

        public ESideBySideColorPaletteKey MoveFrom { get; set; }
        public ESideBySideColorPaletteKey MoveTo { get; set; }

        public ESideBySideColorPaletteKey ReplaceDelete { get; set; }
        public ESideBySideColorPaletteKey ReplaceInsert { get; set; }
    }
}
