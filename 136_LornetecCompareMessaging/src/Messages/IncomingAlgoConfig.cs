/*
 * Carries boolean switches for a comparison run, serialized under the snake_case keys in the
 * DataMember names.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareMessaging.Messages
{
    [Serializable]
    [DataContract]
    public class IncomingAlgoConfig
    {
        [DataMember(Name = "include_matches")]
        public bool IncludeMatches { get; set; }

        [DataMember(Name = "include_style_changes")]
        public bool IncludeStyleChanges { get; set; }

        [DataMember(Name = "detect_tables")]
        public bool DetectTables { get; set; }

        [DataMember(Name = "output_changes_v2_plus")]
        public bool OutputChangesV2Plus { get; set; }

        [DataMember(Name = "enable_header_footer_detection")]
        public bool EnableHeaderFooterDetection { get; set; }

        [DataMember(Name = "use_cvs_reading_order")]
        public bool UseCvsReadingOrder { get; set; }

        [DataMember(Name = "enable_moves")]
        public bool EnableMoves { get; set; }

        [DataMember(Name = "enable_track_changes")]
        public bool EnableTrackChanges { get; set; }

        /// <summary>
        /// Every flag is an auto-property with no initializer, so this default config has all eight
        /// switches false.
        /// </summary>
        public static IncomingAlgoConfig Default()
        {
            return new IncomingAlgoConfig();
        }
    }
}
