using log4net;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI;
using Lornetec.Sweeper.UI.Mip;
using Lornetec.Sweeper.UI.Shell.Platform;

namespace Lornetec.Sweeper.UI.Shell.Windows.Mip;

/// <summary>
/// Windows MIP step over <see cref="MipDocumentGate"/>, run ahead of any analysis from the
/// registered <see cref="IMipPrologue"/>.
/// </summary>
internal static partial class MipGateStep
{
    // ReSharper disable once InconsistentNaming
    private static readonly ILog Log = LogManager.GetLogger(typeof(MipGateStep));

    /// <summary>
    /// The display path becomes a one-segment path for the issue item.
    /// </summary>
    private static IssueDto ToDto(string displayPath, Issue issue) =>
        new IssueItem(new[] { displayPath }.ToPath(), issue).ToDto();
}
