using System;

namespace Lornetec.HttpListener.Services.V2
{
    /// <summary>
    /// Profiles query response compatible with Microsoft Office add-in
    /// </summary>
    public class ProfilesQueryResponse
    {
        private string[] profiles;

        private string currentProfile;

        /// <summary>
        /// Available profile names
        /// </summary>
        public string[] Profiles {
            get {
                return profiles;
            }
            set {
                profiles = value;
            }
        }

        /// <summary>
        /// Currently active profile
        /// </summary>
        public string CurrentProfile {
            get {
                return currentProfile;
            }
            set {
                currentProfile = value;
            }
        }

        /// <summary>
        /// Defaults mean an unset response lists no profiles and an empty current profile rather
        /// than null.
        /// </summary>
        public ProfilesQueryResponse() {
            profiles = Array.Empty<string>();
            currentProfile = "";
        }
    }
}
