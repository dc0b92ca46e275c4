/*
 * Supplies the session key as the username that the per-request session provider reports,
 * delegating each call to it.
 */
namespace Lornetec.HttpListener.Sweeper;

public sealed class PerRequestSweeperSessionKey : ISweeperSessionKey
{
    private readonly PerRequestSweeperSessionProvider _provider;

    public PerRequestSweeperSessionKey(PerRequestSweeperSessionProvider provider)
    {
        _provider = provider;
    }

    public string Current() => _provider.TryGetUsername();
}
