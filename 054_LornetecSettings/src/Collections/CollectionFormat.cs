using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Lornetec.Settings.Collections
{

	/// <summary>
	/// Gives a collection format for <see cref="CollectionIO" />: the current version, the
	/// lists it holds, the migrations from older versions and the checks applied to each
	/// JSON object in a list.
	/// </summary>
	public sealed record CollectionFormat
	{
		/// <summary>The current version. Existing files are upgraded to this.</summary>
		public required int Version {  get; init; }

		/// <summary>The names of all lists being saved.</summary>
		public required IReadOnlyList<string> Lists {  get; init; }

		/// <summary>
		/// When empty, only files already at Version are readable.
		/// </summary>
		public IReadOnlyList<CollectionMigration> Migrations {  get; init; } = [];

		/// <summary>
		/// Checks whether a JSON object is valid for the current format. Should return
		/// <c>null</c> when it is valid, and an appropriate problem name if not.
		/// </summary>
		/// <example>
		/// Typical implementation, reading into a type and returning two different possible problems.
		/// <code>
		/// (list, item) =&gt; {
		///   Setting parsed;
		///   try { parsed = ReadAdminSettings(item); }
		///   catch { parsed = null; }
		///   if (parsed is null) return "InvalidSetting";
		///   return SettingChecks.CheckCode(parsed.Code) is not null ? "InvalidCode" : null;
		/// }
		/// </code>
		/// </example>
		public Func<string, JsonObject, string?> CheckItem {  get; init; } = (_, _) => null;

		/// <summary>
		/// Checks whether a JSON object is valid for a list in the admin's data. Should return
		/// <c>null</c> when it is valid, and an appropriate problem name if not.
		/// <para />
		/// It is combined with <see cref="CheckItem" /> by <see cref="ForAdmin" />, so it need
		/// not repeat those checks.
		/// </summary>
		public Func<string, JsonObject, string?> CheckAdminItem {  get; init; } = (_, _) => null;

		/// <summary>
		/// Returns a version of the format where <see cref="CheckItem" /> also includes
		/// the admin's checks. The first problem found by either check is returned.
		/// </summary>
		public CollectionFormat ForAdmin() => this with
		{
			CheckItem = (name, item) => this.CheckItem(name, item) ?? this.CheckAdminItem(name, item)
		};

		/// <remarks>Version of a file readable before any migration is applied</remarks>
		internal int OldestReadable => Migrations.Count == 0 ? Version : Migrations[0].FromVersion;

		internal void Validate ()
		{
			// Migrations must run one version apart, in order, starting at OldestReadable, so a
			// duplicate or gap throws. Index 0 always passes because OldestReadable is taken from
			// it. For example, Version 5 with migrations from 2, 3 and 4 is accepted and reads
			// files from version 2 on.
			for (int i = 0; i < Migrations.Count; i++)
				if (Migrations[i].FromVersion != OldestReadable + i)
					throw new InvalidOperationException($"Migration {i} is from " +
						$"version {Migrations[i].FromVersion}, expected {OldestReadable + i}");

			// The chain must end one below Version, so applying every step reaches the current
			// version. With Version 5 and migrations from 2 and 3, this throws "Migrations end at
			// version 4, not 5". An empty list skips this check.
			if (Migrations.Count > 0 && Migrations[^1].FromVersion != Version - 1)
				throw new InvalidOperationException($"Migrations end at version " +
					$"{Migrations[^1].FromVersion + 1}, not {Version}");
		}
	}

}
