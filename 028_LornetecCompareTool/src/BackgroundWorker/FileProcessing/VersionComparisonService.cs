/*
 * Picks which DMS versions of a requested document to compare. GetInputFiles resolves the
 * identifier, fetches the document's versions newest first, and drops local copies judged orphaned
 * by FilterOutOrphanedVersions. That filter groups entries by document ID and version and compares
 * each local file's last write time with a server edit date from the injected providers. The
 * remaining versions are searched for the requested one, and the mode decides whether one file, a
 * pair or the whole list is returned. Both local-path helpers share a static per-type reflection
 * cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.BackgroundWorker.FileProcessing
{
    /// <summary>
    /// Service for handling version-aware DMS comparisons.
    /// </summary>
    public class VersionComparisonService : IVersionedInputHandler
    {
        // Cache PropertyInfo per runtime type to avoid repeated reflection checks.
        private static readonly ConcurrentDictionary<Type, PropertyInfo?> _localFilePathPropertyCache = new ConcurrentDictionary<Type, PropertyInfo?>();
        /// <summary>
        /// Supplies the document's versions; GetInputFiles relies on them arriving newest first.
        /// </summary>
        private readonly InputFileVersionsService _inputFileVersionsService;
        /// <summary>
        /// Consulted in enumeration order; if none can handle any entry in a group, every local
        /// copy in that group is dropped.
        /// </summary>
        private readonly IEnumerable<IServerEditDateProvider> _editDateProviders;
        private readonly IInputResourceIdentifierResolverService _inputResourceIdentifierResolverService;
        private readonly IDesktopSettingsProvider _settingsProvider;

        public VersionComparisonService(
            IInputResourceIdentifierResolverService inputResourceIdentifierResolverService,
            InputFileVersionsService inputFileVersionsService,
            IEnumerable<IServerEditDateProvider> editDateProviders,
            IDesktopSettingsProvider settingsProvider)
        {
            _inputResourceIdentifierResolverService = inputResourceIdentifierResolverService;
            _inputFileVersionsService = inputFileVersionsService;
            _editDateProviders = editDateProviders;
            _settingsProvider = settingsProvider;
        }

        public VersionedInputResult GetInputFiles(string resourceIdentifier, CompareVersionsMode mode)
        {
            // Resolve may yield null or a non-DMS file; both are rejected below, so only
            // IDmsInputFile requests reach the version lookup.
            var requestedFile = _inputResourceIdentifierResolverService.Resolve(resourceIdentifier);

            if (requestedFile == null)
            {
                throw new InvalidOperationException("could not parse resource identifier");
            }

            if (requestedFile is not IDmsInputFile dmsRequestedFile)
            {
                throw new InputFileException("Version comparison is only available for files stored in a supported DMS (iManage, NetDocuments, " +
                                             "SharePoint, Renvobex, Renvobex 365, or Worldox).");
            }

            // Materialized once because the list is indexed, searched repeatedly and returned
            // whole in the All mode.
            var dmsVersionsDescending = _inputFileVersionsService.GetVersionsDescending(dmsRequestedFile).ToList();
            
            // Survivors keep their original order, so this list stays newest first.
            var correlatedDmsVersions = FilterOutOrphanedVersions(dmsVersionsDescending);
            
            // Fallback chain: when filtering leaves nothing, try entries without a local copy,
            // then every version unfiltered.
            if (correlatedDmsVersions.Count == 0)
            {
                correlatedDmsVersions = dmsVersionsDescending
                    .Where(v => !HasLocalFilePath(v))
                    .ToList();
            }
            
            if (correlatedDmsVersions.Count == 0)
            {
                correlatedDmsVersions = dmsVersionsDescending;
            }
            
            // Reached only when the DMS returned no versions; the resolved file alone is returned,
            // not flagged as a multi-version result.
            if (correlatedDmsVersions.Count == 0)
            {
                return new VersionedInputResult(new List<IInputFile> { requestedFile }, false, null);
            }
            
            // Index 0 is the newest because the list is kept in descending order. When the DMS
            // returned no versions at all, only the requested file is returned above.
            var newestDmsVersion = correlatedDmsVersions[0];
            
            // Matching runs in stages: identity or resource path here, then document ID plus
            // version text, then original file name.
            IInputFile? requestedVersion = 
                correlatedDmsVersions.FirstOrDefault(v => ReferenceEquals(v, dmsRequestedFile) 
                    || v.ResourcePath == dmsRequestedFile.ResourcePath);
                
            if (requestedVersion == null && requestedFile is IDmsInputFile reqDms)
            {
                // Version text is compared ignoring case, while DocumentId must be equal.
                requestedVersion = correlatedDmsVersions.OfType<IDmsInputFile>()
                    .FirstOrDefault(v => v.DocumentId == reqDms.DocumentId &&
                                         string.Equals(v.Version, reqDms.Version, StringComparison.OrdinalIgnoreCase));
            }

            if (requestedVersion == null)
            {
                // File names are compared with ordinal, case-sensitive equality.
                var byName = correlatedDmsVersions.FirstOrDefault(v => v.OriginalFileName.Equals(dmsRequestedFile.OriginalFileName));
                if (byName != null)
                {
                    requestedVersion = byName;
                }
                else
                {
                    var byDoc = correlatedDmsVersions.FirstOrDefault(v => v.ResourcePath == dmsRequestedFile.ResourcePath);
                    if (byDoc != null)
                    {
                        requestedVersion = byDoc;
                    }
                    else
                    {
                        // With no match at all the requested file itself is used, so
                        // requestedVersion is never null after this block.
                        requestedVersion = requestedFile;
                    }
                }
            }

            // Every pair returned below puts the older file first and the newest last.
            switch (mode)
            {
                case CompareVersionsMode.None:
                {
                    // A single correlated version gives nothing to pair, so only the requested
                    // version is returned.
                    if (correlatedDmsVersions.Count < 2)
                    {
                        return new VersionedInputResult(new List<IInputFile> { requestedVersion }, false, null);
                    }

                    // Requesting the newest means comparing it with an earlier one; e.g. versions
                    // [5,4,3] with request 5 give [previous, 5], the previous one chosen by
                    // strategy.
                    if (ReferenceEquals(newestDmsVersion, requestedVersion) ||
                        newestDmsVersion.ResourcePath == requestedVersion.ResourcePath)
                    {
                        return new VersionedInputResult(new List<IInputFile>
                        {
                            GetPreviousVersionToCompare(correlatedDmsVersions),
                            newestDmsVersion
                        }, false, null);
                    }

                    // An older version was requested, so it goes straight against the newest; e.g.
                    // request 3 of [5,4,3] gives [3,5].
                    return new VersionedInputResult(new List<IInputFile>
                    {
                        requestedVersion,
                        newestDmsVersion
                    }, false, null);
                }
                case CompareVersionsMode.All:
                {
                    // Exactly two versions yield the same kind of pair as the None mode.
                    if (correlatedDmsVersions.Count == 2)
                    {
                        return new VersionedInputResult(new List<IInputFile>
                        {
                            GetPreviousVersionToCompare(correlatedDmsVersions),
                            newestDmsVersion
                        }, false, null);
                    }
                    else if (correlatedDmsVersions.Count < 2)
                    {
                        // Not enough history to compare, return just the newest version
                        return new VersionedInputResult(new List<IInputFile>(){newestDmsVersion}, false, null);
                    }
                    else
                    {
                        // Three or more versions: all correlated versions with the flag set, plus
                        // the unfiltered descending list as the third value.
                        return new VersionedInputResult(correlatedDmsVersions.ToList<IInputFile>(), true, dmsVersionsDescending.ToList<IInputFile>());
                    }
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <summary>
        /// Returns the older version to compare against the newest one, according to the configured selection strategy.
        /// </summary>
        private IInputFile GetPreviousVersionToCompare(List<IDmsInputFile> dmsVersionsDescending)
        {
            // Both callers reach here only with at least two entries, so index 1 exists.
            if (_settingsProvider.DmsVersionSelectionStrategy == DmsPreviousVersionStrategy.ImmediatePrevious)
            {
                return dmsVersionsDescending[1];
            }
            else
            {
                // Prefer the newest version with a different major version
                var source = dmsVersionsDescending[0];
                // Scanning from the newest, the first hit is the newest entry with another major;
                // e.g. majors [3,3,2,1] pick the major-2 entry, while [3,3,3] find none and fall
                // back to index 1.
                var firstToCompare = dmsVersionsDescending.FirstOrDefault(f => f.MajorVersion != source.MajorVersion);
                return firstToCompare ?? dmsVersionsDescending[1];
            }
        }

        /// <summary>
        /// Returns true if the version object has a readable property "LocalFilePath" whose value is set and, if it is a string, not empty or whitespace.
        /// </summary>
        private static bool HasLocalFilePath(object? version)
        {
            if (version == null)
            {
                return false;
            }

            // Uses Type Cache to avoid repeated reflection calls.
            var property = _localFilePathPropertyCache.GetOrAdd(
                version.GetType(), 
                t => t.GetProperty("LocalFilePath", BindingFlags.Public | BindingFlags.Instance));

            // The cache also stores null for types lacking a public instance LocalFilePath, so
            // such types are reflected on once and then always report no local copy.
            if (property == null || !property.CanRead)
            {
                return false;
            }

            var value = property.GetValue(version);
            if (value == null)
            {
                return false;
            }

            // If it's a string, check that it's not empty or whitespace
            if (value is string strValue)
            {
                return !string.IsNullOrWhiteSpace(strValue);
            }

            // Any non-null value that is not a string counts as a local path.
            return true;
        }

        private List<IDmsInputFile> FilterOutOrphanedVersions(List<IDmsInputFile> versions)
        {
            var filteredOut = new List<IDmsInputFile>(versions.Count);
            var orphanedVersions = new HashSet<IDmsInputFile>();

            // Entries sharing DocumentId and Version text form one group, e.g. key "D1@3", so a
            // server entry and its local copies are weighed against each other.
            var dmsGroups = versions.GroupBy(v => $"{v.DocumentId}@{v.Version}");

            foreach (var group in dmsGroups)
            {
                var groupVersions = group.ToList();
                // Groups without a local copy pass through untouched.
                if (!groupVersions.Any(HasLocalFilePath))
                {
                    // No local copies in this group
                    continue;
                }

                // The first entry without a local copy serves as the server reference whose edit
                // date the local copies are measured against.
                var validVersion = groupVersions.FirstOrDefault(v => !HasLocalFilePath(v));
                // Date comparison needs a provider for some entry in the group, a server reference
                // and a date for it; otherwise every local copy in the group is dropped.
                if (groupVersions.Any(HasEditDateProvider)
                    && validVersion != null
                    && TryGetServerEditUtc(validVersion, out var validEditDate))
                {
                    RemoveOrphanedInGroupByEditDate(groupVersions, validEditDate, orphanedVersions);
                }
                else
                {
                    foreach (var version in groupVersions)
                    {
                        if (HasLocalFilePath(version))
                        {
                            orphanedVersions.Add(version);
                        }
                    }
                }
            }

            // Rebuilding from the original list keeps the newest-first order that grouping would
            // not guarantee.
            foreach (var version in versions)
            {
                if (!orphanedVersions.Contains(version))
                {
                    filteredOut.Add(version);
                }
            }

            return filteredOut;
        }

        private static void RemoveOrphanedInGroupByEditDate(List<IDmsInputFile> versionsInGroup, DateTime validEditDateUtc, HashSet<IDmsInputFile> orphanedVersions)
        {
            foreach (var version in versionsInGroup)
            {
                // A local copy last written at or before the server edit is dropped; e.g. server
                // 10:00 drops local 09:30 or 10:00 but keeps 10:15. Entries without a local copy
                // are never added here.
                if (HasLocalFilePath(version) && TryGetFileSystemEditUtc(version, out var otherEditDate) && otherEditDate <= validEditDateUtc)
                {
                    orphanedVersions.Add(version);
                }
            }
        }

        // Checks whether any configured server edit date provider can handle the version.
        private bool HasEditDateProvider(IDmsInputFile version)
        {
            return _editDateProviders.Any(p => p.CanHandle(version));
        }

        // Attempts to get the server edit date using configured server edit date providers.
        private bool TryGetServerEditUtc(IInputFile version, out DateTime editDateUtc)
        {
            // A provider that handles the version but fails to give a date lets later providers
            // try.
            foreach (var provider in _editDateProviders)
            {
                if (provider.CanHandle(version) && provider.TryGetServerEditUtc(version, out editDateUtc))
                {
                    return true;
                }
            }

            editDateUtc = default;
            return false;
        }

        /// <summary>
        /// Reads the last write time of the version's local file.
        /// </summary>
        private static bool TryGetFileSystemEditUtc(object version, out DateTime editDateUtc)
        {
            editDateUtc = default;

            // Look up the cached PropertyInfo for the runtime type.
            var property = _localFilePathPropertyCache.GetOrAdd(version.GetType(), t => t.GetProperty("LocalFilePath", BindingFlags.Public | BindingFlags.Instance));
            if (property == null || !property.CanRead)
            {
                return false;
            }

            var value = property.GetValue(version);
            // Non-string values are turned into text with ToString.
            var filePath = value as string ?? value?.ToString();
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            try
            {
                // For a missing file this call returns a fixed minimal time instead of throwing,
                // which compares as older than a real server date and so marks that copy orphaned.
                editDateUtc = System.IO.File.GetLastWriteTimeUtc(filePath);
                return true;
            }
            catch
            {
                // Failures such as an invalid path or denied access report no date, which leaves
                // that local copy in place.
                return false;
            }
        }
    }
}
