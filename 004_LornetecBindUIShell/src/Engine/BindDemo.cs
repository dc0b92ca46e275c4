using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;
using Lornetec.Bind.UI.Shell;

namespace Lornetec.Bind.UI.Shell.Engine;

/// <summary>
/// <c>--demo</c>: one canned <c>.bind</c> matter read from the shipped demo file (<see cref="Shipped"/>), its synthetic intakes
/// (<see cref="SyntheticPdf.SourcesOf"/>), and the seeding of that matter into a folder.
/// </summary>
public sealed class BindDemo(string json)
{
	public const string FileName = "Smith v Jones (engine).bind";

	/// <summary>The shipped copy — <c>demo/smith-v-jones.bindjson</c> beside the application.</summary>
	public static BindDemo Shipped() => new(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "demo", "smith-v-jones.bindjson")));

	/// <summary>The shipped file's matter.</summary>
	public Matter Matter => FakeJsonImporter.Parse(json).Matter;

	/// <summary>The demo imports' canned intakes (<see cref="SyntheticPdf.SourcesOf"/>).</summary>
	public IEnumerable<SyntheticSource> Sources() => SyntheticPdf.SourcesOf(Matter);

	/// <summary>Seeds the demo onto <c>folder</c>, and only when the options ask for the demo.</summary>
	public Task SeedAsync(BindShellOptions options, MatterStore store, string folder)
		=> options.Demo ? SeedAsync(store, folder) : Task.CompletedTask;

	/// <summary>Saves the demo matter as <c>folder</c>'s <see cref="FileName"/> — unless that file is already there, so repeat demo launches keep what the designer built.</summary>
	public async Task SeedAsync(MatterStore store, string folder)
	{
		string path = Path.Combine(folder, FileName);
		// An existing demo file is left as it is, never merged or replaced.
		if (File.Exists(path)) return;
		// This does nothing when the folder is already there.
		Directory.CreateDirectory(folder);
		MatterSession session = await FakeJsonImporter.BootAsync(store, json).ConfigureAwait(false);
		// The session is closed even when the save throws.
		try { await store.SaveAsAsync(session, path).ConfigureAwait(false); } finally { await store.CloseAsync(session).ConfigureAwait(false); }
	}
}
