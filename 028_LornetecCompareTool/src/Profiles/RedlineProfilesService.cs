namespace Lornetec.CompareTool.Profiles
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Lornetec.Utilities.NetStandard.Extensions;
    using JetBrains.Annotations;

    public class RedlineProfilesService(RedlineProfileRepository redlineProfileRepository) : IRedlineProfilesService
    {
        private readonly RedlineProfileRepository _userRepository = redlineProfileRepository;

        private IEnumerable<RedlineProfileSettings>? _cachedProfiles;
        private string? _cachedDefaultName;
        private EventHandler<ProfilesChangedEventArgs>? profilesChanged;

        public string DefaultProfileName
        {
            // The profile name picked by the merge takes precedence over the stored name until the
            // setter clears it.
            get => _cachedDefaultName ?? RedlineProfileRepository.DefaultProfileName;
            set
            {
                RedlineProfileRepository.DefaultProfileName = value;
                // Clearing the cache lets the stored name show again on the next read.
                _cachedDefaultName = null;
            }
        }

        public bool CanChangeDefault => RedlineProfileRepository.CanChangeDefault;
        public bool BaseAdminProfilesOnlyEnabled => RedlineProfileRepository.BaseAdminProfilesOnlyEnabled;

        public event EventHandler<ProfilesChangedEventArgs> ProfilesChanged
        {
            add
            {
                EventHandler<ProfilesChangedEventArgs>? initialValue;
                EventHandler<ProfilesChangedEventArgs> newValue;
                // A lock-free compare-and-swap loop retries until no other thread changed the
                // handler list between the read and the swap.
                do
                {
                    initialValue = profilesChanged;
                    newValue = (EventHandler<ProfilesChangedEventArgs>)Delegate.Combine(initialValue, value);
                } while (!ReferenceEquals(Interlocked.CompareExchange(ref profilesChanged, newValue, initialValue), initialValue));
            }
            remove
            {
                EventHandler<ProfilesChangedEventArgs>? initialValue;
                EventHandler<ProfilesChangedEventArgs>? newValue;
                do
                {
                    initialValue = profilesChanged;
                    newValue = (EventHandler<ProfilesChangedEventArgs>?)Delegate.Remove(initialValue, value);
                } while (!ReferenceEquals(Interlocked.CompareExchange(ref profilesChanged, newValue, initialValue), initialValue));
            }
        }

        public RedlineProfileSettings GetDefaultProfile()
        {
            return GetProfile(DefaultProfileName);
        }

        public IEnumerable<RedlineProfileSettings> GetProfiles()
        {
            if (_cachedProfiles is not null)
                return _cachedProfiles;

            var baseProfile = _userRepository.GetBaseProfile();

            // Get Admin and User profiles
            var adminProfiles = _userRepository.GetAdminProfiles().ToList();
            var userProfiles = _userRepository.GetUserProfiles().ToList();

            // Get legacy profiles if new profiles don't exist
            if (userProfiles.IsNullOrEmpty())
            {
                // Legacy profiles are read only when the user source yields nothing.
                userProfiles = LegacyProfileProvider.GetProfiles().ToList();
            }

            userProfiles.ForEach(profile =>
            {
                // User profiles start with no enforced values, so only the base profile can
                // enforce settings on them.
                profile.Enforced = [];
            });

            var intermediateProfiles = userProfiles.Concat(adminProfiles).ToList();

            // Apply base profile if it exists
            if (baseProfile != null)
            {
                // Base enforced values are applied to every user and admin profile before the base
                // profile itself joins the list.
                intermediateProfiles.ForEach((profile) => profile.UpdateEnforcedProfileValues(baseProfile));
                intermediateProfiles.Add(baseProfile);
            }

            // Deduplicate profiles, later versions of the profile should overwrite earlier versions.
            intermediateProfiles = [.. intermediateProfiles.GroupBy(profile => profile.Name).ToDictionary(group => group.Key, group => group.Last()).Values];

            // Profiles are returned in creation order, whatever order the merge produced; the
            // cache holds until a save or rename clears it.
            _cachedProfiles = EnsureDefaultProfile(intermediateProfiles).OrderBy(p => p.Created);
            return _cachedProfiles;
        }

        /// <summary>
        /// Falls back from the configured default to "Basic", then to the first profile, then to an
        /// inserted built-in default, so the list is never empty. The cached default name is set to
        /// the picked profile's own name (a stored name may differ from it in letter case); the
        /// stored setting is left unchanged.
        /// </summary>
        private IList<RedlineProfileSettings> EnsureDefaultProfile(IList<RedlineProfileSettings> profiles)
        {
            var configuredDefault = profiles.FirstOrDefault(p => string.Equals(p.Name, DefaultProfileName, StringComparison.OrdinalIgnoreCase));

            if (configuredDefault == null)
            {
                configuredDefault = profiles.FirstOrDefault(p => string.Equals(p.Name, "Basic", StringComparison.OrdinalIgnoreCase));

                if (configuredDefault == null)
                {
                    var deckProfile = profiles.FirstOrDefault();
                    if (deckProfile != null)
                    {
                        configuredDefault = deckProfile;
                    }
                    else
                    {
                        configuredDefault = RedlineProfileSettings.Default;
                        profiles.Insert(0, configuredDefault);
                    }
                }   
            }
            _cachedDefaultName = configuredDefault.Name;
            
            return profiles;
        }

        public RedlineProfileSettings GetProfile(string name)
        {
            var profileData = GetProfiles()?.FirstOrDefault(p =>p.Name == name);
            
            // if all fails return the profile with hardcoded defaults
            return profileData ?? RedlineProfileSettings.Default;
        }

        public bool SaveProfile(RedlineProfileSettings redlineProfileSettings)
        {
            var profiles = GetProfiles().ToList();

            // Only a writable profile with the same name is updated in place.
            int index = profiles.FindIndex(x => x.Name == redlineProfileSettings.Name && !x.ReadOnly);
            var profileToSave = redlineProfileSettings with { ReadOnly = false };

            // Found existing profile just update it
            if (index >= 0)
            {
                profiles[index] = profileToSave;
            }
            // Otherwise always save profile read-only profiles as new user profiles.
            else if (redlineProfileSettings.ReadOnly)
            {
                // A read-only profile is saved as a new writable copy stamped with the current
                // time, which also places it by creation order.
                profileToSave.Created = DateTime.Now;
                return AddProfile(profileToSave);
            }
            else
            {
                // A writable profile with no stored match is not saved.
                return false;
            }

            return SaveProfiles(profiles);
        }

        public bool AddProfile(RedlineProfileSettings redlineProfileSettings)
        {
            var profilesToSave = GetProfiles().ToList();
            // No name check is made here, so a duplicate name is later collapsed by the merge,
            // keeping the one added last.
            profilesToSave.Add(redlineProfileSettings);
            return SaveProfiles(profilesToSave);
        }

        public bool DeleteProfile(string name)
        {
            // The whole merged list, including admin and base profiles, is passed to the
            // repository.
            var nonReadOnlyProfiles = GetProfiles().ToList();
            int index = nonReadOnlyProfiles.FindIndex(x => x.Name == name);

            if (index >= 0)
            {
                nonReadOnlyProfiles.RemoveAt(index);
                return SaveProfiles(nonReadOnlyProfiles);
            }
            return false;
        }

        public RedlineProfileSettings Import(string json)
        {
            // Throws when the JSON cannot be parsed, instead of returning null.
            return _userRepository.ParseUserProfile(json).AssertNotNull();
        }

        public bool RenameProfile(string oldName, string newName)
        {
            var nonReadOnlyProfiles = GetProfiles().ToList();
            int index = nonReadOnlyProfiles.FindIndex(x => x.Name == oldName);
            // A name another profile already has is refused, as the merge on reload would keep
            // only one of the two.
            if (index < 0 || nonReadOnlyProfiles.Exists(x => x.Name == newName)) return false;
            
            // Update the name of the profile to new name
            nonReadOnlyProfiles[index].Name = newName;
            // The cache is cleared before the save, so a failed save still leaves the next read to
            // reload.
            _cachedProfiles = null;
            
            if (!RedlineProfileRepository.SaveProfiles(nonReadOnlyProfiles))
            {
                return false;
            }

            // Update the default profile if it was renamed
            if (oldName == DefaultProfileName)
            {
                DefaultProfileName = newName;
            }
            
            // Listeners get the old and new names here instead of the empty arguments that other
            // saves send.
            profilesChanged?.Invoke(this, new ProfilesChangedEventArgs
            {
                RenamedFrom = oldName,
                RenamedTo = newName,
            });
            
            return true;
        }

        private bool SaveProfiles(IEnumerable<RedlineProfileSettings> profiles)
        {
            _cachedProfiles = null;
            var success = RedlineProfileRepository.SaveProfiles(profiles);
            if (success)
            {
                profilesChanged?.Invoke(this, ProfilesChangedEventArgs.Empty);
            }
            return success;
        }
    }
}
