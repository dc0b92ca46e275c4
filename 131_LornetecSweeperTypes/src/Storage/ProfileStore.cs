/*
 * Keeps cleaning profiles in two string settings: an admin setting that is only read, and a user
 * setting that is read and rewritten as JSON. Load reads the admin collection, falling back to
 * built-in profiles, then reads the user collection and merges the two so admin names win. It then
 * forces the enforced cleaning rules onto every merged profile. The create, delete, rename,
 * set-default and rule-update methods each reload the raw user and admin collections, check the
 * request against them, build a new collection and hand it to SaveCollection, which writes the
 * whole user collection back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Types.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lornetec.Settings;
using log4net;

namespace Lornetec.Sweeper.Types.Storage
{
    /// <summary>
    /// Profile store that reads admin and user profiles from caller-supplied registry settings
    /// and applies enforced cleaning rules on load.
    /// </summary>
    public class ProfileStore : IProfileStore
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ProfileStore));
        /// <summary>
        /// Serialiser with camel-case property names, used by SaveCollection to turn each converted
        /// profile into a JObject before it is written.
        /// </summary>
        private static readonly JsonSerializer UnversionedSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        });

        /// <summary>
        /// Backing settings: the user setting is read and overwritten by edits, and the admin
        /// setting is only read. The enforced rules store supplies rules that override profile
        /// actions on load.
        /// </summary>
        private readonly StringSetting _userSetting;
        private readonly StringSetting _adminSetting;
        private readonly EnforcedCleaningRulesStore _enforcedRulesStore;

        /// <summary>
        /// Binds the store to the ProfileRegistry settings; the internal constructor lets other
        /// settings and rule stores be passed in.
        /// </summary>
        public ProfileStore() : this(ProfileRegistry.UserProfileCollection, ProfileRegistry.AdminProfileCollection, new EnforcedCleaningRulesStore(ProfileRegistry.EnforcedCleaningRules)) { }

        internal ProfileStore(
            StringSetting userSetting,
            StringSetting adminSetting,
            EnforcedCleaningRulesStore enforcedRulesStore)
        {
            _userSetting = userSetting;
            _adminSetting = adminSetting;
            _enforcedRulesStore = enforcedRulesStore;
        }

        /// <summary>
        /// Admin loading comes first and does not throw, because LoadAdminProfileCollection falls
        /// back to built-in profiles. Any user read failure leaves userCollection null, so the
        /// result holds admin profiles only, IsEditable is false and a warning is set. An empty
        /// user setting also yields null but keeps editing enabled.
        /// </summary>
        public ProfileLoadResult Load()
        {
            var adminCollection = LoadAdminProfileCollection();
            ProfileCollection userCollection = null;
            bool isEditable = true;
            string warning = null;

            try
            {
                userCollection = LoadUserProfileCollection();
            }
            catch (InvalidOperationException ex)
            {
                // Parse failures from LoadUserProfileCollection surface as
                // InvalidOperationException and are logged as warnings. Other exceptions are
                // logged as errors, with the same outcome.
                Log.Warn("User profile data is corrupt", ex);
                isEditable = false;
                warning = "User profile data could not be read. Editing is disabled to prevent data loss.";
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load user profiles from registry", ex);
                isEditable = false;
                warning = "User profile data could not be read. Editing is disabled to prevent data loss.";
            }

            var profiles = MergeCollections(adminCollection, userCollection);
            Log.Info($"Loaded {profiles.Profiles.Count} profiles ({profiles.ErrorProfiles.Count} errors) from registry");

            // Enforcement runs after merging, so admin and user profiles alike receive the
            // enforced actions. The rules, including implied ones, are also returned in the
            // result.
            var enforced = LoadEnforcedRules();
            if (enforced.Rules.Count > 0)
            {
                ApplyEnforcement(profiles, enforced);
                Log.Info($"Applied {enforced.Rules.Count} enforced cleaning rule(s) across all profiles");
            }

            return new ProfileLoadResult
            {
                Profiles = profiles,
                IsEditable = isEditable,
                Warning = warning,
                EnforcedRules = enforced
            };
        }

        /// <summary>
        /// Adds implied rules before anything uses the enforced set, so Load and UpdateProfileRules
        /// see the same locked kinds.
        /// </summary>
        private EnforcedCleaningRules LoadEnforcedRules()
        {
            return CoverSplitKinds(_enforcedRulesStore.Load());
        }

        /// <summary>
        /// Maps a combined kind to the finer kinds it was split into; CoverSplitKinds reads it to
        /// imply a Remove on the combined kind.
        /// </summary>
        private static readonly IReadOnlyDictionary<MetadataKind, MetadataKind[]> SplitKindsRequiredBy
            = new Dictionary<MetadataKind, MetadataKind[]>
            {
                [MetadataKind.DocumentProperties] = new[] { MetadataKind.DocumentPropertiesFilename, MetadataKind.DocumentPropertiesUserName }
            };

        /// <summary>
        /// Maps a combined kind to the kind whose action NormalizeRules copies when a rule list has
        /// no entry for the combined kind.
        /// </summary>
        private static readonly IReadOnlyDictionary<MetadataKind, MetadataKind> SplitKindSource
            = new Dictionary<MetadataKind, MetadataKind>
            {
                [MetadataKind.DocumentProperties] = MetadataKind.DocumentPropertiesFilename
            };

        // When an enforced Remove rule covers one of the related kinds, the corresponding kind is implicitly removed too.
        internal static EnforcedCleaningRules CoverSplitKinds(EnforcedCleaningRules enforced)
        {
            // Example: the enforced rules hold Remove for DocumentPropertiesUserName and nothing
            // for DocumentProperties, so one Remove rule for DocumentProperties is implied. A key
            // that is already enforced with any action is left as it is, even when a listed kind
            // is Remove.
            var implied = SplitKindsRequiredBy
                .Where(split => !enforced.IsEnforced(split.Key)
                    && split.Value.Any(older => enforced.TryGetAction(older) is CleaningAction.Remove))
                .Select(split => new EnforcedCleaningRule(split.Key, new CleaningAction.Remove()))
                .ToList();

            // When nothing is implied the same instance is returned. Otherwise a new object keeps
            // the Version and appends the implied rules after the originals.
            if (implied.Count == 0)
                return enforced;

            return new EnforcedCleaningRules
            {
                Version = enforced.Version,
                Rules = enforced.Rules.Concat(implied).ToList()
            };
        }

        /// <summary>
        /// Mutates the profiles' rule lists in place. Matching is by Kind only, so an enforced
        /// action applies to that kind in every family. Rules whose action already equals the
        /// enforced one are left untouched, and kinds with no enforced rule keep their action.
        /// </summary>
        internal static void ApplyEnforcement(ProfileCollection collection, EnforcedCleaningRules enforced)
        {
            if (enforced.Rules.Count == 0)
                return;

            foreach (var profile in collection.Profiles)
            {
                for (int i = 0; i < profile.Rules.Count; i++)
                {
                    var rule = profile.Rules[i];
                    var enforcedAction = enforced.TryGetAction(rule.Kind);
                    if (enforcedAction != null && !Equals(rule.Action, enforcedAction))
                    {
                        // The rule is replaced rather than edited: family and kind are kept, and
                        // only the action is swapped.
                        profile.Rules[i] = new Lornetec.Sweeper.Engine.Policies.PolicyRule(rule.Family, rule.Kind, enforcedAction);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the user profile collection, returning the user collection and the loaded admin collection
        /// for read-only membership checks. Throws if the user data is corrupt so callers cannot proceed
        /// on a partial view.
        /// </summary>
        private (ProfileCollection UserCollection, ProfileCollection AdminCollection) LoadCollectionForModification()
        {
            // The admin collection here may be the built-in defaults, so built-in names and ids
            // are also reserved by the callers' checks.
            var admin = LoadAdminProfileCollection();
            var json = _userSetting.Value;
            ProfileCollection userCollection;
            // An empty user setting gives an empty collection rather than null, so edits can
            // proceed when nothing is stored yet. Unlike LoadUserProfileCollection, stored rules
            // are not normalised and enforcement is not applied, so saving writes the rules back
            // as stored.
            if (string.IsNullOrWhiteSpace(json))
            {
                userCollection = new ProfileCollection();
            }
            else
            {
                var envelope = ProfileStorageParser.TryParse(json);
                if (envelope == null)
                {
                    throw new InvalidOperationException(
                        "Cannot modify profiles: existing user registry data is corrupt. Use Reset to overwrite.");
                }

                var user = ProfileStorageMigrator.ToDomain(envelope);
                // Stamping forces every stored profile to the User type, whatever the JSON says.
                StampProfileType(user, ProfileType.User);
                userCollection = user;
            }

            return (userCollection, admin);
        }

        /// <summary>
        /// Writes the whole user collection as a version 1 JSON object, replacing the setting's
        /// previous value. Any exception is logged and not rethrown to the caller.
        /// </summary>
        private void SaveCollection(ProfileCollection collection)
        {
            try
            {
                // Parsed profiles go through the latest storage converter. Error entries are
                // written back from their RawJson, so data that failed to parse is kept. Entries
                // whose Error equals the admin-name conflict message built from their own name are
                // dropped; that is the message MergeCollections gives user profiles that clash
                // with admin names.
                var unified = new JObject
                {
                    ["version"] = 1,
                    ["defaultProfileId"] = collection.DefaultProfileId,
                    ["profiles"] = new JArray(
                        collection.Profiles
                            .Select(p => JObject.FromObject(LatestProfileStorageConverter.ProfileFromDomain(p), UnversionedSerializer))
                            .Concat(collection.ErrorProfiles.Where(e => e.Error != ErrorMessageUserConflict(e.Name ?? "")).Select(e => e.RawJson)))
                };

                _userSetting.Value = unified.ToString(Formatting.None);
                Log.Info($"Saved {collection.Profiles.Count} profiles ({collection.ErrorProfiles.Count} errors) to user registry");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save profiles to registry", ex);
            }
        }

        /// <summary>
        /// Overwrites the user setting with one fresh profile without reading the existing data.
        /// This is the route the corrupt-data message in LoadCollectionForModification points to
        /// when the edit methods refuse to run.
        /// </summary>
        public void Reset()
        {
            try
            {
                SaveCollection(CreateDefaultCollection());
                Log.Info("Reset user profiles to defaults");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to reset profiles", ex);
            }
        }

        /// <summary>
        /// Resolve <paramref name="profileId"/> (or the store's default when <c>null</c>) into an
        /// <see cref="IPolicy"/>, applying the given <paramref name="overrides"/>.
        /// </summary>
        public IPolicy ResolvePolicy(string profileId = null, IEnumerable<PolicyOverride> overrides = null)
        {
            // Each call performs a full Load, so the resolved policy reflects the current
            // settings, with enforcement applied and admin-name conflicts excluded.
            var collection = Load().Profiles;
            var profile = collection.ResolveProfile(profileId);
            return profile.ToPolicy(overrides);
        }

        public void CreateProfile(string name)
        {
            // Names are compared case-insensitively against admin profiles, user profiles and
            // named error entries, so 'Work' is rejected when 'WORK' exists in any of them.
            var (collection, adminCollection) = LoadCollectionForModification();

            if (adminCollection.Profiles.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"A profile named '{name}' already exists.");
            }

            if (collection.Profiles.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"A profile named '{name}' already exists.");
            }

            if (collection.ErrorProfiles.Any(e => e.Name != null && string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"A profile named '{name}' already exists.");
            }

            // A new profile gets a fresh GUID id and the rule list from FullCleanRules: one
            // default-action rule per registered kind and family.
            var profile = new Profile
            {
                Id = Guid.NewGuid().ToString(),
                Name = name,
                Type = ProfileType.User,
                Created = DateTime.UtcNow,
                Rules = FullCleanRules()
            };

            // The default profile id and the error entries carry over unchanged, and the new
            // profile is appended at the end.
            var updatedCollection = new ProfileCollection
            {
                DefaultProfileId = collection.DefaultProfileId,
                Profiles = collection.Profiles.Concat(new[] { profile }).ToList(),
                ErrorProfiles = collection.ErrorProfiles
            };

            SaveCollection(updatedCollection);
        }

        /// <summary>
        /// Admin ids are refused. Any other id is removed from both the user profiles and the error
        /// entries, so a broken entry can be deleted too.
        /// </summary>
        public void DeleteProfile(string id)
        {
            var (collection, admin) = LoadCollectionForModification();

            if (admin.Profiles.Any(p => p.Id == id))
            {
                throw new InvalidOperationException("Cannot delete an admin or built-in profile.");
            }

            var updatedProfiles = collection.Profiles.Where(p => p.Id != id).ToList();
            var updatedErrors = collection.ErrorProfiles.Where(e => e.Id != id).ToList();

            var newDefaultId = collection.DefaultProfileId;
            if (newDefaultId == id)
            {
                // Example: deleting the default while user profiles A and B remain gives A. With
                // none left it gives the first admin profile's id, and with neither an empty
                // string.
                newDefaultId = updatedProfiles.FirstOrDefault()?.Id ?? admin.Profiles.FirstOrDefault()?.Id ?? "";
            }

            var updatedCollection = new ProfileCollection
            {
                DefaultProfileId = newDefaultId,
                Profiles = updatedProfiles,
                ErrorProfiles = updatedErrors
            };

            SaveCollection(updatedCollection);
        }

        public void RenameProfile(string id, string newName)
        {
            var (collection, admin) = LoadCollectionForModification();

            // Admin profiles, non-user profiles and entries that failed to parse cannot be
            // renamed.
            if (admin.Profiles.Any(p => p.Id == id))
            {
                throw new InvalidOperationException("Cannot modify an admin or built-in profile.");
            }

            var profile = collection.Profiles.FirstOrDefault(p => p.Id == id);
            if (profile != null && profile.Type != ProfileType.User)
            {
                throw new InvalidOperationException($"Cannot modify a {profile.Type} profile.");
            }

            if (collection.ErrorProfiles.Any(e => e.Id == id))
            {
                throw new InvalidOperationException("Cannot rename a profile that failed to parse.");
            }

            if (admin.Profiles.Any(p => string.Equals(p.Name, newName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"A profile named '{newName}' already exists.");
            }

            // The profile being renamed is skipped, so a case-only change such as 'work' to 'Work'
            // is allowed.
            if (collection.Profiles.Any(p => p.Id != id && string.Equals(p.Name, newName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"A profile named '{newName}' already exists.");
            }

            if (collection.ErrorProfiles.Any(e => e.Name != null && string.Equals(e.Name, newName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"A profile named '{newName}' already exists.");
            }

            // A new Profile replaces the renamed one, with Updated set to now. Created and the
            // same rule list are carried over.
            var updatedProfiles = collection.Profiles.Select(p =>
                p.Id == id
                    ? new Profile { Id = p.Id, Name = newName, Type = p.Type, Created = p.Created, Updated = DateTime.UtcNow, Rules = p.Rules }
                    : p).ToList();

            var updatedCollection = new ProfileCollection
            {
                DefaultProfileId = collection.DefaultProfileId,
                Profiles = updatedProfiles,
                ErrorProfiles = collection.ErrorProfiles
            };

            SaveCollection(updatedCollection);
        }

        public void SetDefaultProfile(string id)
        {
            // Admin ids are accepted as defaults; MergeCollections later keeps such an id because
            // the merged profiles include admin ones. Error entries are rejected before the
            // existence check.
            var (collection, admin) = LoadCollectionForModification();

            if (collection.ErrorProfiles.Any(e => e.Id == id))
            {
                throw new InvalidOperationException("Cannot set a profile that failed to parse as default.");
            }

            bool profileExists = collection.Profiles.Any(p => p.Id == id);
            bool adminProfileExists = admin.Profiles.Any(p => p.Id == id);

            if (!profileExists && !adminProfileExists)
            {
                throw new ArgumentException($"Profile with ID '{id}' not found.");
            }

            var updatedCollection = new ProfileCollection
            {
                DefaultProfileId = id,
                Profiles = collection.Profiles.ToList(),
                ErrorProfiles = collection.ErrorProfiles
            };

            SaveCollection(updatedCollection);
        }

        /// <summary>
        /// Applies only to existing user profiles. Admin ids, non-user types, error entries and
        /// unknown ids are rejected, in that order.
        /// </summary>
        public void UpdateProfileRules(string id, List<Lornetec.Sweeper.Engine.Policies.PolicyRule> rules)
        {
            var (collection, admin) = LoadCollectionForModification();

            if (admin.Profiles.Any(p => p.Id == id))
            {
                throw new InvalidOperationException("Cannot modify an admin or built-in profile.");
            }

            var profile = collection.Profiles.FirstOrDefault(p => p.Id == id);
            if (profile != null && profile.Type != ProfileType.User)
            {
                throw new InvalidOperationException($"Cannot modify a {profile.Type} profile.");
            }

            if (collection.ErrorProfiles.Any(e => e.Id == id))
            {
                throw new InvalidOperationException("Cannot update rules for a profile that failed to parse.");
            }

            if (!collection.Profiles.Any(p => p.Id == id))
            {
                throw new ArgumentException($"Profile with ID '{id}' not found.");
            }

            // Submitted rules are first normalised to the full kind and family set, then enforced
            // kinds are reset to the profile's stored actions. Example: kind K is enforced, the
            // stored rule for (F, K) has action A and the caller submits B. A is saved, and on
            // load ApplyEnforcement replaces it with the enforced action.
            var normalized = NormalizeRules(rules);
            var enforced = LoadEnforcedRules();
            var finalRules = PreserveEnforcedKinds(normalized, enforced, profile.Rules);

            var updatedProfiles = collection.Profiles.Select(p => p.Id == id
                ? new Profile { Id = p.Id, Name = p.Name, Type = p.Type, Created = p.Created, Updated = DateTime.UtcNow, Rules = finalRules }
                : p).ToList();

            var updatedCollection = new ProfileCollection
            {
                DefaultProfileId = collection.DefaultProfileId,
                Profiles = updatedProfiles,
                ErrorProfiles = collection.ErrorProfiles
            };

            SaveCollection(updatedCollection);
        }

        /// <summary>
        /// Stops callers from changing the stored action of an enforced kind. The lookup is keyed
        /// by family and kind, so originalRules must not hold two rules for the same pair, because
        /// ToDictionary throws on duplicate keys. A submitted enforced rule with no stored
        /// counterpart passes through unchanged.
        /// </summary>
        internal static List<Lornetec.Sweeper.Engine.Policies.PolicyRule> PreserveEnforcedKinds(
            IEnumerable<Lornetec.Sweeper.Engine.Policies.PolicyRule> submittedRules,
            EnforcedCleaningRules enforced,
            List<Lornetec.Sweeper.Engine.Policies.PolicyRule> originalRules)
        {
            // With no enforced rules, the submitted rules are copied as they are.
            if (enforced.Rules.Count == 0)
                return submittedRules.ToList();

            var originalLookup = originalRules.ToDictionary(r => (r.Family, r.Kind), r => r.Action);

            return submittedRules.Select(r =>
            {
                if (!enforced.IsEnforced(r.Kind))
                    return r;

                if (!originalLookup.TryGetValue((r.Family, r.Kind), out var originalAction))
                    return r;

                return new Lornetec.Sweeper.Engine.Policies.PolicyRule(r.Family, r.Kind, originalAction);
            }).ToList();
        }

        /// <summary>
        /// Produces one rule for each kind in MetadataInfoRegistry and each family that kind
        /// supports, in registry order. Input rules for pairs outside the registry are dropped.
        /// Duplicates in the input resolve to the last one seen, since the lookup entry is
        /// overwritten.
        /// </summary>
        internal static List<Lornetec.Sweeper.Engine.Policies.PolicyRule> NormalizeRules(IEnumerable<Lornetec.Sweeper.Engine.Policies.PolicyRule> rules)
        {
            var ruleLookup = new Dictionary<(Lornetec.Sweeper.Engine.Policies.DocumentFamily Family, MetadataKind Kind), CleaningAction>();
            foreach (var r in rules)
            {
                ruleLookup[(r.Family, r.Kind)] = r.Action;
            }

            var result = new List<Lornetec.Sweeper.Engine.Policies.PolicyRule>();
            foreach (var kv in MetadataInfoRegistry.Registry)
            {
                var kind = kv.Key;
                var definition = kv.Value;

                foreach (var family in definition.SupportedFamilies)
                {
                    CleaningAction action;
                    // Lookup order: an explicit rule for the pair, else (for a combined kind) the
                    // action of its source kind in the same family, else the kind's default.
                    // Example: input holding only (F, DocumentPropertiesFilename, Remove) also
                    // gives (F, DocumentProperties) Remove, while other kinds get defaults.
                    if (ruleLookup.TryGetValue((family, kind), out var existing))
                    {
                        action = existing;
                    }
                    else if (SplitKindSource.TryGetValue(kind, out var sourceKind) &&
                             ruleLookup.TryGetValue((family, sourceKind), out var sourceAction))
                    {
                        action = sourceAction;
                    }
                    else
                    {
                        action = BuiltInProfileFactory.DefaultActionForKind(definition);
                    }

                    result.Add(new Lornetec.Sweeper.Engine.Policies.PolicyRule(family, kind, action));
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces each profile's rule list with its normalised form, mutating the collection's
        /// profiles.
        /// </summary>
        private static void NormalizeAllProfileRules(ProfileCollection collection)
        {
            foreach (var profile in collection.Profiles)
            {
                profile.Rules = NormalizeRules(profile.Rules);
            }
        }

        /// <summary>
        /// Normalising an empty list yields the default action for every registered kind and
        /// family.
        /// </summary>
        private static List<Lornetec.Sweeper.Engine.Policies.PolicyRule> FullCleanRules() => NormalizeRules(Enumerable.Empty<Lornetec.Sweeper.Engine.Policies.PolicyRule>());

        /// <summary>
        /// Falls back to the built-in profiles when the admin setting is blank, fails to parse, or
        /// holds no profiles and no error entries, or when any step throws. Read and parse failures
        /// are therefore not passed on to callers.
        /// </summary>
        internal ProfileCollection LoadAdminProfileCollection()
        {
            try
            {
                var json = _adminSetting.Value;
                if (string.IsNullOrWhiteSpace(json))
                {
                    Log.Info("No admin profiles in registry, returning built-in defaults");
                    return CreateBuiltInProfileCollection();
                }

                var envelope = ProfileStorageParser.TryParse(json);
                if (envelope == null)
                {
                    Log.Warn("Admin profile parse failure — returning built-in defaults");
                    return CreateBuiltInProfileCollection();
                }

                var admin = ProfileStorageMigrator.ToDomain(envelope);
                if (admin.Profiles.Count == 0 && admin.ErrorProfiles.Count == 0)
                {
                    Log.Info("Empty admin profile collection, returning built-in defaults");
                    return CreateBuiltInProfileCollection();
                }

                // Admin rules are normalised and every profile is stamped Admin, regardless of the
                // type stored in the JSON.
                NormalizeAllProfileRules(admin);
                StampProfileType(admin, ProfileType.Admin);
                Log.Info($"Loaded {admin.Profiles.Count} admin profiles ({admin.ErrorProfiles.Count} errors) from registry");
                return admin;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load admin profiles from registry", ex);
                return CreateBuiltInProfileCollection();
            }
        }

        /// <summary>
        /// Returns null for a blank setting, which MergeCollections treats as no user profiles.
        /// Throws InvalidOperationException when the text cannot be parsed, which Load turns into a
        /// read-only result.
        /// </summary>
        internal ProfileCollection LoadUserProfileCollection()
        {
            var json = _userSetting.Value;
            if (string.IsNullOrWhiteSpace(json))
                return null;

            var envelope = ProfileStorageParser.TryParse(json);
            if (envelope == null)
                throw new InvalidOperationException("User profile data could not be read (unversioned format).");

            var user = ProfileStorageMigrator.ToDomain(envelope);
            NormalizeAllProfileRules(user);
            StampProfileType(user, ProfileType.User);
            return user;
        }

        /// <summary>
        /// Admin profiles come first and are always kept. A user profile whose name matches an
        /// admin profile name, ignoring case, becomes an error entry with the conflict message
        /// instead of being merged. User error entries are appended after the admin ones.
        /// </summary>
        internal static ProfileCollection MergeCollections(ProfileCollection admin, ProfileCollection user)
        {
            var profiles = new List<Profile>(admin.Profiles);
            var errorProfiles = new List<ErrorProfile>(admin.ErrorProfiles);
            if (user != null)
            {
                var adminNames = new HashSet<string>(admin.Profiles.Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
                foreach (var userProfile in user.Profiles)
                {
                    if (adminNames.Contains(userProfile.Name))
                    {
                        errorProfiles.Add(new ErrorProfile
                        {
                            Id = userProfile.Id,
                            Name = userProfile.Name,
                            Error = ErrorMessageUserConflict(userProfile.Name)
                        });
                    }
                    else
                    {
                        profiles.Add(userProfile);
                    }
                }

                errorProfiles.AddRange(user.ErrorProfiles);
            }
            // The default falls back in steps: the user's default if it names a merged profile,
            // else the admin default if it does, else the first merged profile, else an empty
            // string. Example: a user default pointing at a profile dropped for a name clash is
            // replaced by the admin default.
            var defaultProfileId = user?.DefaultProfileId ?? "";
            if (string.IsNullOrEmpty(defaultProfileId) ||
                !profiles.Any(p => p.Id == defaultProfileId))
            {
                defaultProfileId = admin.DefaultProfileId;
            }
            if (string.IsNullOrEmpty(defaultProfileId) ||
                !profiles.Any(p => p.Id == defaultProfileId))
            {
                defaultProfileId = profiles.FirstOrDefault()?.Id ?? "";
            }

            return new ProfileCollection
            {
                DefaultProfileId = defaultProfileId,
                Profiles = profiles,
                ErrorProfiles = errorProfiles
            };
        }

        internal static ProfileCollection CreateBuiltInProfileCollection() => BuiltInProfileFactory.Create();

        /// <summary>
        /// Builds what Reset saves: one user profile named Standard Clean with default rules, set
        /// as the default profile.
        /// </summary>
        private static ProfileCollection CreateDefaultCollection()
        {
            var standardClean = new Profile
            {
                Id = Guid.NewGuid().ToString(),
                Name = "Standard Clean",
                Type = ProfileType.User,
                Created = DateTime.UtcNow,
                Rules = FullCleanRules()
            };

            return new ProfileCollection
            {
                DefaultProfileId = standardClean.Id,
                Profiles = new List<Profile> { standardClean }
            };
        }

        /// <summary>
        /// Profiles of the wrong type are replaced with copies carrying expectedType rather than
        /// edited. The copies keep the id, name, dates and the same rule list, and the collection's
        /// list is modified in place.
        /// </summary>
        private static void StampProfileType(ProfileCollection collection, ProfileType expectedType)
        {
            for (int i = 0; i < collection.Profiles.Count; i++)
            {
                var p = collection.Profiles[i];
                if (p.Type != expectedType)
                {
                    collection.Profiles[i] = new Profile
                    {
                        Id = p.Id,
                        Name = p.Name,
                        Type = expectedType,
                        Created = p.Created,
                        Updated = p.Updated,
                        Rules = p.Rules
                    };
                }
            }
        }

        /// <summary>
        /// This text also marks merge-conflict entries: SaveCollection drops error entries whose
        /// Error equals it.
        /// </summary>
        private static string ErrorMessageUserConflict(string name) =>
            $"A profile named '{name}' is managed by your administrator. Rename or delete this profile to resolve the conflict.";

        /// <summary>
        /// A read-only setting that always reads as an empty string and discards writes; its Key is
        /// a fixed marker name.
        /// </summary>
        private sealed class NoEnforcementSetting : StringSetting
        {
            public override string Value
            {
                get => "";
                set { }
            }

            public override string DefaultValue => "";

            public override bool IsReadOnly => true;

            public override bool HasExplicitValue => false;

            public override string Key => "__no_enforcement__";
        }
    }
}
