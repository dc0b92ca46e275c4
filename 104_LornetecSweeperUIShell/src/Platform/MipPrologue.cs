using System.Threading.Tasks;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    /// <summary>
    /// Per-platform MIP-only issue payload: at most ONE Blocked issue (prepended) and at most
    /// ONE Warning issue (appended). Either field null collapses the corresponding side.
    /// </summary>
    public readonly record struct MipPrologue(IssueDto? Blocked, IssueDto? Warning);

    /// <summary>
    /// Per-platform MIP-issue detector seam, called once per format-window open.
    /// </summary>
    public interface IMipPrologue
    {
        /// <summary>
        /// Returns the resolved MipPrologue for the given artefact handle + optional display
        /// path.
        /// </summary>
        Task<MipPrologue> RunAsync(ArtefactHandle handle, string? displayPath = null);
    }

    /// <summary>
    /// Default no-op detector: returns the empty MipPrologue (no Blocked, no
    /// Warning).
    /// </summary>
    public sealed class NoMipPrologue : IMipPrologue
    {
        /// <summary>
        /// default(MipPrologue) has both fields null, so neither a Blocked nor a Warning issue is
        /// added, and the task is already complete.
        /// </summary>
        public Task<MipPrologue> RunAsync(ArtefactHandle handle, string? displayPath = null) => Task.FromResult(default(MipPrologue));
    }
}
