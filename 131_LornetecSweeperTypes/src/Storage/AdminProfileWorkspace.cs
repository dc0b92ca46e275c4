/*
 * Keeps an editable set of profiles in memory, seeded with the built-in ones, and applies edits,
 * JSON imports and exports to that set. Every edit builds a new ProfileCollection, swaps it into
 * _profiles instead of changing the old one, and marks the workspace dirty. Loading the defaults
 * or a successful import clears the flag. Export writes the current set as a versioned JSON
 * object, and Import replaces the set from such text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Types.Extensions;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Admin implementation of IProfileStore that provides read-write profile management.
/// Maintains an in-memory profile collection that can be loaded from JSON and saved.
/// </summary>
public class AdminProfileWorkspace : IProfileStore
{
	static readonly ILog _log = LogManager.GetLogger(typeof(AdminProfileWorkspace));

	/// <summary>
	/// Used by Export so that converted profiles are written with camelCase property names.
	/// </summary>
	static readonly JsonSerializer _converterSerializer = JsonSerializer.Create(
		new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

	/// <summary>
	/// The methods here replace this as a whole and never edit it in place, so a result returned
	/// earlier by Load is not altered by later edits.
	/// </summary>
	ProfileCollection _profiles;

	/// <summary>
	/// Creates a new AdminProfileWorkspace with built-in profiles initialized.
	/// </summary>
	public AdminProfileWorkspace()
	{
		_profiles = new ProfileCollection();
		PopulateWithDefaults();
	}

	/// <summary>
	/// Indicates whether the workspace has unsaved modifications.
	/// </summary>
	public bool IsDirty { get; private set; }

	/// <inheritdoc />
	public ProfileLoadResult Load() =>
		new ProfileLoadResult
		{
			Profiles = _profiles,
			IsEditable = true
		};

	/// <inheritdoc />
	public IPolicy ResolvePolicy(string? profileId = null, IEnumerable<PolicyOverride>? overrides = null) =>
		_profiles.ResolveProfile(profileId).ToPolicy(overrides);

	/// <inheritdoc />
	public void CreateProfile(string name)
	{
		// Names are compared ignoring case, so "standard" collides with an existing "Standard".
		if (_profiles.Profiles.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
		{
			throw new ArgumentException($"A profile named '{name}' already exists.");
		}

		// A new profile gets a fresh GUID as its id, the User type and the normalized form of an
		// empty rule list.
		var newProfile = new Profile
		{
			Id = Guid.NewGuid().ToString(),
			Name = name,
			Type = ProfileType.User,
			Created = DateTime.UtcNow,
			Rules = ProfileStore.NormalizeRules(Enumerable.Empty<PolicyRule>())
		};

		_profiles = new ProfileCollection
		{
			DefaultProfileId = _profiles.DefaultProfileId,
			Profiles = _profiles.Profiles.Concat(new[] { newProfile }).ToList(),
			ErrorProfiles = _profiles.ErrorProfiles
		};

		IsDirty = true;
	}

	/// <inheritdoc />
	public void DeleteProfile(string id)
	{
		// The id is removed from both the valid and the error profiles; an id found in neither
		// leaves both lists unchanged.
		var remainingErrorProfiles = _profiles.ErrorProfiles.Where(e => e.Id != id).ToList();
		var remainingProfiles = _profiles.Profiles.Where(p => p.Id != id).ToList();

		var defaultId = _profiles.DefaultProfileId;
		if (defaultId == id)
		{
			// With profiles A and B and A as default, deleting A makes B the default; deleting the
			// last profile leaves an empty id.
			defaultId = remainingProfiles.FirstOrDefault()?.Id ?? "";
		}

		_profiles = new ProfileCollection
		{
			DefaultProfileId = defaultId,
			Profiles = remainingProfiles,
			ErrorProfiles = remainingErrorProfiles
		};

		IsDirty = true;
	}

	/// <inheritdoc />
	public void RenameProfile(string id, string newName)
	{
		// The profile being renamed is left out of the check, so changing only the case of its own
		// name is allowed.
		if (_profiles.Profiles.Any(p => p.Id != id && string.Equals(p.Name, newName, StringComparison.OrdinalIgnoreCase)))
		{
			throw new ArgumentException($"A profile named '{newName}' already exists.");
		}

		// The matching profile is rebuilt with the new name and an Updated stamp, keeping its id,
		// type, creation time and rules.
		var renamedProfiles = _profiles.Profiles.Select(p =>
			p.Id == id
				? new Profile
				{
					Id = p.Id,
					Name = newName,
					Type = p.Type,
					Created = p.Created,
					Updated = DateTime.UtcNow,
					Rules = p.Rules
				}
				: p).ToList();

		_profiles = new ProfileCollection
		{
			DefaultProfileId = _profiles.DefaultProfileId,
			Profiles = renamedProfiles,
			ErrorProfiles = _profiles.ErrorProfiles
		};

		IsDirty = true;
	}

	/// <inheritdoc />
	public void SetDefaultProfile(string id)
	{
		if (_profiles.Profiles.All(p => p.Id != id))
		{
			throw new ArgumentException($"Profile with ID '{id}' not found.");
		}

		_profiles = new ProfileCollection
		{
			DefaultProfileId = id,
			Profiles = _profiles.Profiles.ToList(),
			ErrorProfiles = _profiles.ErrorProfiles
		};

		IsDirty = true;
	}

	/// <inheritdoc />
	public void UpdateProfileRules(string id, List<PolicyRule> rules)
	{
		if (_profiles.Profiles.All(p => p.Id != id))
		{
			throw new ArgumentException($"Profile with ID '{id}' not found.");
		}

		// Rules get the same normalization as a new profile's rules before they are stored.
		var normalizedRules = ProfileStore.NormalizeRules(rules);

		var updatedProfiles = _profiles.Profiles.Select(p =>
			p.Id == id
				? new Profile
				{
					Id = p.Id,
					Name = p.Name,
					Type = p.Type,
					Created = p.Created,
					Updated = DateTime.UtcNow,
					Rules = normalizedRules
				}
				: p).ToList();

		_profiles = new ProfileCollection
		{
			DefaultProfileId = _profiles.DefaultProfileId,
			Profiles = updatedProfiles,
			ErrorProfiles = _profiles.ErrorProfiles
		};

		IsDirty = true;
	}

	/// <inheritdoc />
	public void PopulateWithDefaults()
	{
		// Replaces every profile, user ones included, and clears the flag because the set now
		// matches the built-in state.
		_profiles = BuiltInProfileFactory.Create();
		IsDirty = false;
	}

	/// <inheritdoc />
	public void Reset()
	{
		PopulateWithDefaults();
	}

	/// <inheritdoc />
	public void Import(string json)
	{
		try
		{
			var envelope = ProfileStorageParser.TryParse(json);
			if (envelope is null)
			{
				// Text the parser rejects is still read as a JSON object, and only {} or
				// {"profiles":[]} gives an empty set. Malformed text makes JObject.Parse throw a
				// JsonException, which is reported below as invalid JSON.
				if (IsValidEmptyCollection(JObject.Parse(json)))
				{
					_profiles = new ProfileCollection();
					IsDirty = false;
					_log.Info("Imported empty collection (no version field)");
					return;
				}

				throw new AdminProfileImportException(
					"Invalid profile data: missing required \"version\" field. " +
					"Only empty objects ({}) and empty profile arrays ({\"profiles\":[]}) are accepted without a version.");
			}

			var domain = ProfileStorageMigrator.ToDomain(envelope);
			_profiles = domain;
			IsDirty = false;
			_log.Info($"Imported {domain.Profiles.Count} profiles ({domain.ErrorProfiles.Count} errors)");
		}
		catch (AdminProfileImportException)
		{
			// Rethrown unchanged so the general handler below does not wrap an import error a
			// second time.
			throw;
		}
		catch (JsonException ex)
		{
			throw new AdminProfileImportException($"Invalid JSON: {ex.Message}", ex);
		}
		catch (Exception ex)
		{
			throw new AdminProfileImportException($"Import failed: {ex.Message}", ex);
		}
	}

	static bool IsValidEmptyCollection(JObject obj)
	{
		// An object with no values has no properties, which is the case {}.
		if (!obj.HasValues)
		{
			return true;
		}

		var properties = obj.Properties().ToList();
		// Exactly one property, named "profiles", holding an empty array; {"profiles":[],"x":1}
		// fails on the count.
		if (properties.Count == 1 && properties[0].Name == "profiles" && properties[0].Value is JArray arr && arr.Count == 0)
		{
			return true;
		}

		return false;
	}

	/// <inheritdoc />
	public string Export()
	{
		var profiles = _profiles.Profiles.Select(p => JObject.FromObject(LatestProfileStorageConverter.ProfileFromDomain(p), _converterSerializer));
		// Error profiles keep their raw JSON and are appended after the valid profiles in the same
		// array.
		var errors = _profiles.ErrorProfiles.Select(e => e.RawJson);

		var root = new JObject
		{
			["version"] = 1,
			["defaultProfileId"] = _profiles.DefaultProfileId,
			["profiles"] = new JArray(profiles.Concat(errors))
		};

		return root.ToString(Formatting.None);
	}
}
