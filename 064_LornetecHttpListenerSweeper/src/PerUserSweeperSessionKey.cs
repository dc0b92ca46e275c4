/*
 * Session key implementation whose Current returns an empty string on every call.
 */
namespace Lornetec.HttpListener.Sweeper;

public sealed class PerUserSweeperSessionKey : ISweeperSessionKey
{
    public string Current() => "";
}
