/*
 * Declares one parameterless method that returns the current key as a string.
 */
namespace Lornetec.HttpListener.Sweeper
{
    public interface ISweeperSessionKey
    {
        string Current();
    }
}
