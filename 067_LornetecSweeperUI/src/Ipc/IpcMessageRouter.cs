/*
 * Receives raw text messages from the named-pipe server, parses them into typed messages and sends
 * each one either to the window activator or to the clean request handler, returning an IPC
 * response. Blank input gets an empty response. Input that cannot be parsed gets a failure
 * carrying the parser's error. A message type with no matching case gets a failure naming that
 * type.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Sweeper.UI.Ipc.Handlers;
using Lornetec.Utilities.NetStandard.Text;

using log4net;

namespace Lornetec.Sweeper.UI.Ipc;

internal sealed class IpcMessageRouter(IMainWindowActivator activator, CleanRequestHandler cleanRequestHandler) : IIpcMessageHandler
{
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly IMainWindowActivator activator = activator;
    private readonly CleanRequestHandler cleanRequestHandler = cleanRequestHandler;

    public TimeSpan AggregationWindow => TimeSpan.Zero;

    public async Task<IpcMessageResponse> HandleMessage(string message)
    {
        logger.Info($"[IPC] Handling message: {LinkRedaction.ForLog(message)}");

        if (string.IsNullOrWhiteSpace(message))
        {
            return new IpcMessageResponse.Empty();
        }

        // Both the return value and the parsed result are checked, so a parser that reports
        // success but yields null still ends in a failure response.
        if (!IpcMessageParser.TryParse(message, out var parsed, out var error) || parsed is null)
        {
            logger.Warn($"[IPC] Failed to parse message '{LinkRedaction.ForLog(message)}': {error}");
            return new IpcMessageResponse.Failed(error ?? "parse error");
        }

        // No token is passed, so a clean request started from this entry point cannot be
        // cancelled.
        return await HandleMessage(parsed, CancellationToken.None).ConfigureAwait(false);
    }

    private async Task<IpcMessageResponse> HandleMessage(IpcMessage message, CancellationToken cancellationToken)
    {
        switch (message)
        {
            case IpcMessage.Show:
            {
                activator.Activate();
                return new IpcMessageResponse.Empty();
            }

            // A silent launch is acknowledged without activating the window.
            case IpcMessage.SilentLaunch:
            {
                return new IpcMessageResponse.Empty();
            }

            case IpcMessage.CleanRequest cleanMessage:
            {
                // The response is returned only after the clean handler finishes; if the handler
                // throws, the exception reaches the caller rather than becoming a Failed response.
                await cleanRequestHandler.Handle(cleanMessage, cancellationToken).ConfigureAwait(false);
                return new IpcMessageResponse.Empty();
            }

            default:
            {
                logger.Warn("[IPC] Unknown message type: " + message.GetType().Name);
                return new IpcMessageResponse.Failed("unknown message type: " + message.GetType().Name);
            }
        }
    }
}
