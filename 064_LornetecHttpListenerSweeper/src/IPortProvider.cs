/*
 * Declares one parameterless method that resolves and returns an integer port.
 */
namespace Lornetec.HttpListener.Sweeper
{
    public interface IPortProvider
    {
        int ResolvePort();
    }
}
