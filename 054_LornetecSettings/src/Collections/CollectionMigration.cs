using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lornetec.Settings.Collections
{
	/// <summary>
	/// One step of a format's migrations. Each item of a list is upgraded from
	/// <see cref="FromVersion" /> to the next version.
	/// </summary>
	public sealed record CollectionMigration (int FromVersion,
		Func<string, JsonObject, JsonObject> MigrateItem);

}
