/*
 * Five settable result types: a recent-files page, a capabilities snapshot, a profile list, a
 * health report and the task record a health report can hold. None has logic beyond its
 * constructor, which fills in non-null defaults so most members of a fresh instance can be read
 * without null checks. Related values are stored, not derived. Nothing here ties Count or Total to
 * Files, or the grace-period flags to the task times, so whoever fills them must keep them
 * consistent.
 */
using System;

namespace Lornetec.HttpListener.Services.V2
{
    /// <summary>
    /// Holds recent file entries with two separate counters. Files starts as the shared empty array
    /// from Array.Empty, so an unfilled result has zero entries rather than null.
    /// </summary>
    public class RecentFilesResult
    {
        private RecentFileDto[] files;

        /// <summary>
        /// Total and Count are independent integers that start at zero. Neither is computed from
        /// Files.Length, so both stay 0 after Files is assigned unless they are set too.
        /// </summary>
        private int total;

        private int count;

        public RecentFileDto[] Files {
            get {
                return files;
            }
            set {
                files = value;
            }
        }

        public int Total {
            get {
                return total;
            }
            set {
                total = value;
            }
        }

        public int Count {
            get {
                return count;
            }
            set {
                count = value;
            }
        }

        public RecentFilesResult() {
            files = Array.Empty<RecentFileDto>();
        }
    }

    /// <summary>
    /// Holds a version plus a typed capabilities object, where DesktopInfoQueryResponse stores
    /// capabilities as an untyped object.
    /// </summary>
    public class CapabilitiesResult
    {
        private string version;

        private StructuredDesktopCapabilities structuredCapabilities;

        private string locale;

        public string Version {
            get {
                return version;
            }
            set {
                version = value;
            }
        }

        public StructuredDesktopCapabilities StructuredCapabilities {
            get {
                return structuredCapabilities;
            }
            set {
                structuredCapabilities = value;
            }
        }

        public string Locale {
            get {
                return locale;
            }
            set {
                locale = value;
            }
        }

        public CapabilitiesResult() {
            version = "";
            // A new StructuredDesktopCapabilities brings empty lists, an empty format matrix and a
            // ValidationLimits with its own defaults, so entries can be added at once. Locale
            // alone is left null here.
            structuredCapabilities = new StructuredDesktopCapabilities();
        }
    }

    /// <summary>
    /// Same shape and defaults as ProfilesQueryResponse: an empty profile array and an empty
    /// current-profile name.
    /// </summary>
    public class ProfilesResult
    {
        private string[] profiles;

        private string currentProfile;

        public string[] Profiles {
            get {
                return profiles;
            }
            set {
                profiles = value;
            }
        }

        public string CurrentProfile {
            get {
                return currentProfile;
            }
            set {
                currentProfile = value;
            }
        }

        public ProfilesResult() {
            profiles = Array.Empty<string>();
            currentProfile = "";
        }
    }

    /// <summary>
    /// Status, Version and Instance start as empty strings, while Message and CurrentTask start
    /// null. An unfilled report therefore has no task attached.
    /// </summary>
    public class HealthResult
    {
        private string status;

        private string version;

        private string instance;

        private string message;

        private CurrentTaskInfo currentTask;

        private DateTime timestamp;

        public string Status {
            get {
                return status;
            }
            set {
                status = value;
            }
        }

        public string Version {
            get {
                return version;
            }
            set {
                version = value;
            }
        }

        public string Instance {
            get {
                return instance;
            }
            set {
                instance = value;
            }
        }

        public string Message {
            get {
                return message;
            }
            set {
                message = value;
            }
        }

        public CurrentTaskInfo CurrentTask {
            get {
                return currentTask;
            }
            set {
                currentTask = value;
            }
        }

        public DateTime Timestamp {
            get {
                return timestamp;
            }
            set {
                timestamp = value;
            }
        }

        public HealthResult() {
            status = "";
            version = "";
            instance = "";
            // The timestamp is taken once, in UTC, when the object is constructed. Later reads
            // return that same moment unless Timestamp is set again.
            timestamp = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Timing fields for one task. Until they are assigned, StartTime is DateTime.MinValue and
    /// Duration and GracePeriod are TimeSpan.Zero.
    /// </summary>
    public class CurrentTaskInfo
    {
        private string taskType;

        private string description;

        private DateTime startTime;

        private TimeSpan duration;

        private TimeSpan gracePeriod;

        /// <summary>
        /// IsWithinGracePeriod and IsOverdue are stored flags that start false. They are not
        /// computed from StartTime, Duration or GracePeriod, and setting one does not change the
        /// other.
        /// </summary>
        private bool isWithinGracePeriod;

        private bool isOverdue;

        public string TaskType {
            get {
                return taskType;
            }
            set {
                taskType = value;
            }
        }

        public string Description {
            get {
                return description;
            }
            set {
                description = value;
            }
        }

        public DateTime StartTime {
            get {
                return startTime;
            }
            set {
                startTime = value;
            }
        }

        public TimeSpan Duration {
            get {
                return duration;
            }
            set {
                duration = value;
            }
        }

        public TimeSpan GracePeriod {
            get {
                return gracePeriod;
            }
            set {
                gracePeriod = value;
            }
        }

        public bool IsWithinGracePeriod {
            get {
                return isWithinGracePeriod;
            }
            set {
                isWithinGracePeriod = value;
            }
        }

        public bool IsOverdue {
            get {
                return isOverdue;
            }
            set {
                isOverdue = value;
            }
        }

        public CurrentTaskInfo() {
            taskType = "";
            description = "";
        }
    }
}
