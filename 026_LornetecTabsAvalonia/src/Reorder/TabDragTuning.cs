using Lornetec.Tabs.Avalonia.Platform;
#if AVALONIA_WIN32 || AVALONIA_X11 || AVALONIA_MACOS || AVALONIA_BROWSER
using Lornetec.Tabs.Avalonia.Platform.Native;
#endif

namespace Lornetec.Tabs.Avalonia.Reorder
{
    /// <summary>
    /// All tunable drag policy thresholds in one place. Geometry facts belong to
    /// the slot-layout; timing policy belongs here.
    /// </summary>
    internal static class TabDragTuning
    {
        // Activation and detach --------------------------------

        /// <summary>Pixel distance from press position that moves from Pending to Reorder.</summary>
        public const double ActivationThreshold = 5.0;
        /// <summary>Pixel outset beyond the strip geometry within which a pull-out reverts to reorder.</summary>
        public const double DetachMargin = 8.0;
        /// <summary>Extra physical-edge travel before the slots mark the clamp (speed independent).</summary>
        public const double ClampOvershootSlack = 8.0;

        // Motion timings --------------------------------------

        public const double SlideMs = 180;
        public const double WidthTransitionMs = 180;
        public const double EnterDwellMs = 90;
        public const double LeaveGraceMs = 160;
        public const double BoundaryInset = 8.0;
        public const double IndexDeadZone = 6.0;
        /// <summary>Lower bound for equal tab width; the strip divides its permanent width between the two.</summary>
        public const double DefaultMinTabWidth = 56;
        public const double DefaultMaxTabWidth = 240;
        public const double DefaultCloseButtonMinTabWidth = 150;
        /// <summary>The committed lane scroll is the ONE motion law: first-reveal paint and keyboard
        /// reveals animate to it; drag keeps easing to the SAME target.</summary>
        public const double ScrollTransitionMs = 180;
        public const double ScrollIntoViewPadding = 8.0;
        /// <summary>Pointer band from the fixed strip edges where a reordering drag
        /// advances the pursuit target toward the overflow in that direction.</summary>
        public const double EdgeAutoScrollMargin = 24.0;
        /// <summary>Fastest reachable speed at full margin depth, in DIPs per
        /// scheduled frame — a rate, not a teleport, so clock-loss handling and
        /// existing assertions are unchanged; the gap slide stays 180 ms.</summary>
        public const double EdgeAutoScrollDipsPerFrame = 12.0;
        /// <summary>Follow-window chosen-corner write mode on Windows (benchmarked).</summary>
        public const FollowWriteMode DefaultFollowWriteMode = FollowWriteMode.Immediate;
    }
}
