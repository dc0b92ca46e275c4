using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Engine.Time;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Settings;

namespace Lornetec.Bind.Engine;

/// <summary>
/// Tunables for <see cref="BindEngine"/>. StoreRoot is passed positionally; everything else
/// defaults in its initializer.
/// </summary>
public sealed record BindEngineOptions(string StoreRoot)
{
    /// <summary>
    /// The source of the engine's time. It defaults to the shared SystemClock.Instance, so every
    /// options value that does not set a clock reads the same one. A caller or test that needs
    /// controlled time sets its own IClock here, since StoreRoot is the only value the constructor
    /// takes. A copy made with `with` keeps the same clock reference unless it is set again.
    /// </summary>
    public IClock Clock { get; init; } = SystemClock.Instance;

    /// <summary>
    /// Runs the engine's scheduled work. It defaults to the shared SystemScheduler.Instance, so
    /// options that do not set a scheduler all share that one. It can be set independently of
    /// Clock, so a caller replacing only one of them gets the system default for the other.
    /// </summary>
    public IScheduler Scheduler { get; init; } = SystemScheduler.Instance;

    /// <summary>
    /// Carry a production-review view URL on each job's records. Off by default.
    /// </summary>
    public bool ViewUrls { get; init; } = false;

    /// <summary>
    /// How a bind against a matter with no record yields one, when no document names its title. Null (the default)
    /// means it yields none. A caller with a title source sets it.
    /// </summary>
    public Lornetec.Bind.Types.Matter? NewMatter { get; init; } = null;

    /// <summary>
    /// The app's version as a generate proposes it.
    /// </summary>
    public string AppVersion { get; init; } = "0.0.0";

    /// <summary>
    /// Deferred generate choices for a call that arrives pre-wired. Null by default.
    /// </summary>
    public Task<GenerateOptions>? Generate { get; init; } = null;

    /// <summary>
    /// Who stamps each change the engine makes. The current user's name by default; a caller with an
    /// authenticated user passes it here.
    /// </summary>
    public string Actor { get; init; } = Environment.UserName;

    /// <summary>
    /// What ties expression carries across the old→new comparison. Null in the options is an
    /// ingredient unset, not a resolved default.
    /// </summary>
    public ICarryAligner? Aligner { get; init; } = null;

    /// <summary>
    /// The source of per-page text for redaction and extraction. Null in the options is an
    /// ingredient unset, not a resolved default.
    /// </summary>
    public IPageTextSource? Text { get; init; } = null;

    /// <summary>
    /// Turns input on disk into a coherent body a bind works against. Null in the options is an
    /// ingredient unset.
    /// </summary>
    public ISourceIntake? Intake { get; init; } = null;

    /// <summary>
    /// Limit on each extraction. Null -- the default -- is no limit.
    /// </summary>
    public int? PageLimit { get; init; } = null;

    /// <summary>
    /// Where suspend-time text prepares. Null in options is an ingredient unset, not a resolved default.
    /// </summary>
    public ITextPreparation? TextPreparation { get; init; } = null;

    /// <summary>
    /// The PII engine codifying finds are recognized by. Null in options is an ingredient unset, not
    /// a resolved default.
    /// </summary>
    public IPiiScanner? Pii { get; init; } = null;

    /// <summary>
    /// The operator's output destinations -- a ranked list of <em>root</em>s the write worker writes
    /// <c>out/{matter}/…</c> under. Null in options is an ingredient unset, not a resolved default;
    /// an unset one falls to the install's <see cref="FolderDestinations"/>.
    /// </summary>
    public IOutputDestinations? Outputs { get; init; } = null;

    /// <summary>
    /// The backend that holds the file settings live in and whether it is managed.
    /// </summary>
    public BindSettingsSource Settings { get; init; } = BindSettingsSource.From(new InMemorySettingsBackend(), null, null);

    /// <summary>
    /// The record store's region/country.
    /// </summary>
    public string? Region { get; init; } = null;

    /// <summary>
    /// The firm library a matter's templates are looked up in. Null by default.
    /// </summary>
    public FirmLibrary? Library { get; init; } = null;

    /// <summary>
    /// Checks a checklist template's linkage. Null in options is an ingredient unset, not a
    /// resolved default.
    /// </summary>
    public TemplateChecker? TemplateCheck { get; init; } = null;

    /// <summary>
    /// The store folders holding matter markdowns.
    /// </summary>
    public IReadOnlyList<string> MatterRoots { get; init; } = [];

    /// <summary>
    /// As <see cref="MatterRoots"/> for the transient family.
    /// </summary>
    public IReadOnlyList<string> TransientRoots { get; init; } = [];

    /// <summary>
    /// How one file's bytes are read; a seam a test can replace. Reads the file by default.
    /// </summary>
    internal Func<string, byte[]> ReadContent { get; init; } = File.ReadAllBytes;

    /// <summary>
    /// The apply's publish, as a seam for tests.
    /// </summary>
    internal Action<string> FinaliseCommitting { get; init; } = OutputFinalizer.Finalise;
}
