using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Core
{
    /// <summary>
    /// Asks the user through a <see cref="NetworkShareConsent"/> before a link has the
    /// worker read files on a network share, and logs the servers that were refused.
    /// </summary>
    internal sealed class LinkNetworkPathConsent : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LinkNetworkPathConsent));
        private readonly NetworkShareConsent consent;

        public LinkNetworkPathConsent(IDialogService dialogService)
        {
            // The dialog answer is a yes/no question; only an explicit true counts as consent, so
            // any other answer is a refusal.
            consent = new NetworkShareConsent(ask: (servers, _) => Task.FromResult<bool?>(dialogService.AskYesNoQuestion(
                PromptFor(servers)) is true));
        }

        /// <summary>The network paths among the files this link would have the worker read.</summary>
        public static IReadOnlyList<string> NetworkPathsNamedBy(IpcMessage message) =>
            message is ILornetecScheme scheme
                ? [.. scheme.LinkPaths.OfType<string>().Where(NetworkPath.IsNetworkPath)]
                : [];

        public bool? Answer(IReadOnlyCollection<string> servers) => consent.Answer(servers);

        public async Task<bool> AllowAsync(IReadOnlyCollection<string> servers)
        {
            // No cancellation token is passed, so this waits until every server has an answer.
            var refused = await consent.RefusedAsync(servers, CancellationToken.None).ConfigureAwait(false);
            if (refused.Count > 0)
            {
                Log.Warn($"Network files on {string.Join(", ", refused)} refused");
            }

            // Access is allowed only when no server was refused; an empty server set is therefore
            // allowed.
            return refused.Count == 0;
        }

        public void Dispose() => consent.Dispose();

        private static string PromptFor(IReadOnlyList<string> servers) =>
            string.Format(CultureInfo.CurrentCulture, Messages.Link_NetworkFilesPrompt,
                string.Join(Environment.NewLine, servers.Select(server => $@"\\{server}")));
    }
}
